/*
 * Builds autocomplete hint lists for dispatch entry fields. A hint comes either from a text file
 * in the common application data folder or from the contact (Rolodex) and city tables. A
 * file-backed instance reads one hint per line and keeps recently applied hints at the front,
 * capped by maxHints; an explicit Dispose writes them back. A Rolodex-backed instance fills its
 * own hints and the shared static lists, sorted by facility-type clue. It keeps every contact so
 * the lookup methods can resolve typed text to a record, showing a chooser dialog when several
 * match.
 */
using WELRITRO.BL.Data.SqlData;
using WELRITRO.Common;
using WELRITRO.Common.UtilityDataFunctions;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace WELRITRO.BL.Data {
	public class HintManager : IDisposable {
		/// <summary>
		/// These lists are static, so every instance and caller shares them. Each Rolodex load
		/// clears and refills them all, and its reordering step assigns new list objects to some of
		/// them, so a reference cached before a reload keeps pointing at the old list.
		/// </summary>
		public static List<string> reactReferringPhysicianHints = new List<string>();
		public static List<string> reactReferringFacilityHints = new List<string>();
		public static List<string> reactReceivingPhysicianHints = new List<string>();
		public static List<string> reactReceivingUnitHints = new List<string>();
		public static List<string> runWindowTransportDestinationHints = new List<string>();
		public static List<string> reactCommonReferringFacilityHints = new List<string>();
		public static List<string> allReactRefferingFacilityLevelHints = new List<string>();
		public static List<string> runWindowCommonTransportDestinationHints = new List<string>();

		public static List<string> mciFacilities = new List<string>();

		/// <summary>
		/// For a file instance, one hint per line, most recent first. For a Rolodex instance,
		/// facility addresses, names, "++"-prefixed names and "--code--name" speed-code entries.
		/// </summary>
		public AutoCompleteStringCollection hints;
		private string hintFileName;
		/// <summary>
		/// Zero means no cap; the table-backed constructor sets it so.
		/// </summary>
		private int maxHints;
		/// <summary>
		/// Set by the table-backed constructor so that Dispose never overwrites the hint file with
		/// table data.
		/// </summary>
		private bool dontUpdateHints = false;
		/// <summary>
		/// Filled only by LoadHintsFromSql; for a file-backed instance it stays empty, so the
		/// lookup methods return null or an empty string there.
		/// </summary>
		private List<RolodexRecord> contacts;

		/// <summary>
		/// Set only after a Rolodex load passes the memory check; an early return leaves it
		/// unchanged.
		/// </summary>
		public bool SqlHintsLoaded { get; set; }

		private HintManager() {
			hints = new AutoCompleteStringCollection();
			contacts = new List<RolodexRecord>();
		}

		/// <summary>
		/// The finalizer also goes through Dispose, but only an explicit Dispose rewrites the
		/// hint file.
		/// </summary>
		~HintManager() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the explicit path writes the file, because UpdateHintFile needs the managed hints
		/// collection and writer.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if(disposing && !dontUpdateHints) {
				UpdateHintFile();
			}
		}

		/// <summary>
		/// With wantData false, or a table name other than "Rolodex" or "Cities", the instance ends
		/// up with an empty hints collection. The resolved path is kept, but the file is never
		/// written because dontUpdateHints is set first.
		/// </summary>
		public HintManager(string hintFileName, string tableName, bool wantData) : this() {
			dontUpdateHints = true;
			this.hintFileName = hintFileName;
			maxHints = 0;
			this.hintFileName = DispatchPaths.Combine(DispatchPaths.GetApplicationPath(PATHTYPES.CommonAppDataPath), hintFileName);
			if(wantData) {
				if(tableName == "Rolodex") {  // for ALL Rolodex entries
					LoadHintsFromSql();
				} else if(tableName == "Cities") {
					LoadCityHints();
				}
			}
		}

		/// <summary>
		/// On low memory it returns before clearing, so any previous hints stay. Cities are
		/// trimmed, sorted, then de-duplicated, so rows " Avon", "Avon", "Berea" give "Avon",
		/// "Berea".
		/// </summary>
		private void LoadCityHints() {
			if(!MemoryRequirements.HaveEnoughMemory()) {
				return;
			}
			if(hints != null) {
				if(hints.Count > 0) {
					hints.Clear();
				}
			}
			using(var sqlAdapter = new SqlDataThread(SqlDataThread.accessParms[0])) {
				DataSet ds = sqlAdapter.GetCitiesInRange();
				if(ds.HasAnyRows()) {
					List<string> uniqueHints = ds.Tables[0].AsEnumerable().Select(dr => dr["City"].ToString().Trim()).OrderBy(city => city).Distinct().ToList();
					foreach(string hint in uniqueHints) {
						hints.Add(hint);
					}
				}
				if(ds != null) {
					ds.Dispose();
				}
			}
		}

		/// <summary>
		/// Raises the hint-file connection event with ShouldDisconnect set before clearing, and
		/// again once the lists are rebuilt. Listeners are therefore told about the span in which
		/// the shared lists are empty or partly built. If contacts come back null or empty, the
		/// lists stay cleared.
		/// </summary>
		private void LoadHintsFromSql() {
			if(!MemoryRequirements.HaveEnoughMemory()) {
				return;
			}
			EventDispatcher.TriggerHintFileConnection(this, new EventArgsHintFileConnection { ShouldDisconnect = true });
			if(hints != null) {
				hints.Clear();
			}
			reactReferringFacilityHints.Clear();
			reactReferringPhysicianHints.Clear();
			reactReceivingPhysicianHints.Clear();
			reactReceivingUnitHints.Clear();
			runWindowTransportDestinationHints.Clear();
			reactCommonReferringFacilityHints.Clear();
			runWindowCommonTransportDestinationHints.Clear();
			allReactRefferingFacilityLevelHints.Clear();
			mciFacilities.Clear();
			using(var sqlAdapter = new SqlDataThread(SqlDataThread.accessParms[0])) {
				contacts = sqlAdapter.ReadRolodex("%", ROLODEX_SEARCH_MODE.SEARCH_CONTACTNAME);		// will retrieve all rows
				if(contacts != null && contacts.Count > 0) {
					string city = string.Empty;
					string name;
					string speedCode;
					foreach(var row in contacts) {
						// A masterIdx of -1 marks a facility (master) row; department rows carry
						// the idx of their facility in masterIdx, which is how
						// GetDepartmentRowFromMatchingRecord finds them.
						if(row.masterIdx == -1) {                  // is this a facility row?
							name = row.Name.Trim();
							speedCode = row.speedCode.Trim();
							// The address is added even when empty. For Name "Mercy" and speed
							// code "MH", the facility adds "++Mercy", "Mercy" and "--MH--Mercy".
							// Department rows add nothing here.
							hints.Add(row.AddressLine1.Trim());
							city = row.AddressLine1.Trim();
							if(!string.IsNullOrEmpty(name)) {
								hints.Add("++" + row.Name.Trim());
								hints.Add(row.Name.Trim());
								name = row.Name.Trim();
							}
							if(!string.IsNullOrEmpty(speedCode)) {
								hints.Add("--" + row.speedCode.Trim() + "--" + row.Name.Trim());
							}
						}
					}
					string clue;

					// Each clue is read from a site parameter and matched against whole words of a
					// contact's facility type. A blank clue, as the runTransportDest call may
					// give, makes LoadCollectionFromHints take every facility name.
					clue = SiteParameters.GetSiteParameterValue(0, "RefFac", "hosp" )[0];
					LoadCollectionFromHints(reactReferringFacilityHints, clue, contacts, true);

					clue = SiteParameters.GetSiteParameterValue(0, "RefPhys", "doctor")[0];
					LoadCollectionFromHints(reactReferringPhysicianHints, clue, contacts, true);

					clue = SiteParameters.GetSiteParameterValue(0, "RecUnit", "hosp")[0];
					LoadCollectionFromHints(reactReceivingUnitHints, clue, contacts, true);

					clue = SiteParameters.GetSiteParameterValue(0, "RecPhys", "react")[0];
					LoadCollectionFromHints(reactReceivingPhysicianHints, clue, contacts, true);

					clue = SiteParameters.GetSiteParameterValue(0, "runTransportDest", "")[0];
					LoadCollectionFromHints(runWindowTransportDestinationHints, clue, contacts, false);

					clue = SiteParameters.GetSiteParameterValue(0, "LocalRefFac", "lHosp")[0];
					LoadCollectionFromHints(reactCommonReferringFacilityHints, clue, contacts, true);

					clue = SiteParameters.GetSiteParameterValue(0, "RareRefFac", "rareFac")[0];	// for use in RE/ACT criteria tab
					LoadCollectionFromHints(allReactRefferingFacilityLevelHints, clue, contacts, false);

					clue = SiteParameters.GetSiteParameterValue(0, "MCIType", "MCI")[0];
					LoadCollectionFromHints(mciFacilities, clue, contacts, false);

					clue = SiteParameters.GetSiteParameterValue(0, "LocalRunTransportDest", "lDest")[0];
					LoadCollectionFromHints(runWindowCommonTransportDestinationHints, clue, contacts, false);

					// Moves the locally common entries to the top, above a separator. Referring
					// ["A","B","C"] with common ["B"] becomes ["B","----------","A","C"]. Except
					// also removes duplicates from the remainder.
					if(reactCommonReferringFacilityHints.Count > 0) {
						reactReferringFacilityHints = reactReferringFacilityHints.Except(reactCommonReferringFacilityHints).ToList<string>();
						reactReferringFacilityHints.Insert(0, "----------");
						reactReferringFacilityHints.InsertRange(0, reactCommonReferringFacilityHints);
					}
					if(runWindowCommonTransportDestinationHints.Count > 0) {
						runWindowTransportDestinationHints = runWindowTransportDestinationHints.Except(runWindowCommonTransportDestinationHints).ToList<string>();
						runWindowTransportDestinationHints.Insert(0, "----------");
						runWindowTransportDestinationHints.InsertRange(0, runWindowCommonTransportDestinationHints);
					}
					// Runs even when there is no common list. Rare ["A","X"] against referring
					// ["B","----------","A","C"] keeps only "X", giving
					// ["B","----------","A","C","----------","X"].
					allReactRefferingFacilityLevelHints = allReactRefferingFacilityLevelHints.Except(reactReferringFacilityHints).ToList<string>();
					allReactRefferingFacilityLevelHints.Insert(0, "----------");
					allReactRefferingFacilityLevelHints.InsertRange(0, reactReferringFacilityHints);
				}
			}
			EventDispatcher.TriggerHintFileConnection(this, new EventArgsHintFileConnection(false));
			SqlHintsLoaded = true;
		}

		/// <summary>
		/// Appends to the collection without clearing it, and sorts it on every call. The clue must
		/// equal one space-separated word of facilityType, ignoring case: "Hosp Trauma" matches
		/// "hosp", but "Hospital" does not. With includeDepartments, a matching department row adds
		/// its Department name rather than the facility name.
		/// </summary>
		private void LoadCollectionFromHints(List<string> collection, string clue, List<RolodexRecord> contacts, bool includeDepartments, bool sortResults = true) {
			if(!string.IsNullOrWhiteSpace(clue)) {
				clue = clue.ToLower();
				var rows = from dr1 in contacts 
						   where (!string.IsNullOrWhiteSpace(dr1.facilityType) && dr1.facilityType.ToLower().Split(' ').ToList().Contains(clue)) 
						   select dr1;
				if(includeDepartments) {
					foreach(var row in rows) {
						if(row.masterIdx == -1) {
							collection.Add(row.Name.Trim());
						} else {
							collection.Add(row.Department.Trim());
						}
					}
				} else {																		// no department search
					collection.AddRange((from dr1 in rows where dr1.masterIdx == -1 select dr1.Name.Trim() ).ToList());
				}
				
			} else {
				collection.AddRange((from dr1 in contacts where dr1.masterIdx == -1 select dr1.Name.Trim()).ToList());
			}
						
			if(sortResults) {
				collection.Sort();
			}
		}

		/// <summary>
		/// On a file-backed instance this replaces the hints with table entries, and an explicit
		/// Dispose would then write those entries to that file.
		/// </summary>
		public void ForceReload() {
			LoadHintsFromSql();
		}

		/// <summary>
		/// Throws if the file is missing, because StreamReader opens it immediately. The maxHints
		/// cap is not applied while loading, only in NewHintApplied.
		/// </summary>
		public HintManager(string hintFileName, int maxHints = 10) : this() {
			this.maxHints = maxHints;
			this.hintFileName = DispatchPaths.Combine(DispatchPaths.GetApplicationPath(PATHTYPES.CommonAppDataPath), hintFileName);
			using(StreamReader sr = new StreamReader(this.hintFileName)) {
				string line;
				while((line = sr.ReadLine()) != null) {
					hints.Add(line.Trim());
				}
			}
		}

		/// <summary>
		/// Returns only facility rows with some address part and the clue as a whole facility-type
		/// word. A null clue throws at ToLower.
		/// </summary>
		public List<RolodexRecord> GetAllContactsHavingFacilityType(string clue) {
			clue = clue.ToLower().Trim();
			var rows = (from dr1 in contacts
					   where dr1.masterIdx == -1 && !string.IsNullOrEmpty(dr1.AddressLine1 + dr1.City + dr1.State) && !string.IsNullOrWhiteSpace(dr1.facilityType) && dr1.facilityType.ToLower().Split(' ').ToList().Contains(clue)
					   select dr1).ToList();		// won't bring back records with no address information        
			return rows;
		}

		/// <summary>
		/// First tries the whole selection. Failing that, it splits on '#' and looks up the part
		/// before the first '#'. For "Mercy#ER", it finds "Mercy", takes phone, extension and notes
		/// from its "ER" department if one exists, and appends "#ER" to the address unless the
		/// address already contains it. Any exception is swallowed; setComments is then false and
		/// whatever row was built so far is returned.
		/// </summary>
		public RolodexRow GetContactRowFromSelection(ROLODEX_SEARCH_MODE searchMode, string selection, out bool setComments, string name = "") {
			RolodexRow resultRow = null;
			try {
				RolodexRecord dr = GetContactRowFromSelection(RolodexSearchSource.AllContacts, searchMode, selection.Trim(), out setComments, name);
				if(dr != null) {
					return new RolodexRow {
						Name = dr.Name.Trim(),
						AddressLine1 = dr.AddressLine1.Trim(),
						City = (dr.City == null) ? string.Empty : dr.City.Trim(),
						State = (dr.State == null) ? string.Empty : dr.State.Trim(),
						Zip = (dr.Zip == null) ? string.Empty : dr.Zip.Trim(),
						Phone = dr.Phone.Trim(), PhExt = dr.PhExt.Trim(),
						SpecialNotes = dr.SpecialNotes.Trim()
					};
				} else {
					string[] selections = selection.Split('#');
					string suite = string.Empty;
					if(selections.Length > 0) {
						// Joins every part after the first with spaces, so "100 Main#Suite#4"
						// gives the suite "Suite 4".
						for(int i = 1; i < selections.Length; i++) {
							suite += " " + selections[i];
						}
						suite = suite.Trim();
					}
					dr = GetContactRowFromSelection(RolodexSearchSource.AllContacts, searchMode, selections[0].Trim(), out setComments, name);
					if(dr != null) {
						resultRow = new RolodexRow {
							Name = dr.Name.Trim(),
							AddressLine1 = dr.AddressLine1.Trim(),
							City = dr.City.Trim(),
							State = dr.State.Trim(),
							Zip = dr.Zip.Trim(),
							Phone = dr.Phone.Trim(),
							PhExt = dr.PhExt.Trim(),
							SpecialNotes = dr.SpecialNotes.Trim()
						};
						if(selections.Length > 1) {
							dr = GetDepartmentRowFromMatchingRecord(dr.idx, selections[1].Trim());
							if(dr != null) {
								resultRow.Phone = dr.Phone.Trim();
								resultRow.PhExt = dr.PhExt.Trim();
								resultRow.SpecialNotes = dr.SpecialNotes.Trim();
							}
						}
						if(suite.Length > 0 && !resultRow.AddressLine1.Contains(suite)) {
							resultRow.AddressLine1 = resultRow.AddressLine1.Trim() + "#" + suite;
						}
					}
				}
			} catch {
				setComments = false;
			}
			return resultRow;
		}

		/// <summary>
		/// Matches departments of the facility whose idx is given, ignoring case on the department
		/// name, and returns the first one in contact order.
		/// </summary>
		private RolodexRecord GetDepartmentRowFromMatchingRecord(int masterIdx, string departmentName) {
			RolodexRecord resultDr = null;
			var drs = (contacts.Where(a => a.masterIdx == masterIdx && a.Department.Trim().ToLower() == departmentName.ToLower()).ToList());
			if(drs.Count > 0) {
				resultDr = drs[0];
			}
			return resultDr;
		}

		/// <summary>
		/// The mode picks the field: address prefix, facility name or department name, or, for any
		/// other mode, speed code. In each case no match returns null and one match returns that
		/// record, while several matches open a modal chooser. Cancelling it returns null with
		/// setComments false; every other path leaves setComments true.
		/// </summary>
		public RolodexRecord GetContactRowFromSelection(RolodexSearchSource searchSource, ROLODEX_SEARCH_MODE searchMode, string selection, out bool setComments, string name = "") {
			RolodexRecord result = null;
			selection = selection.Trim().ToLower();
			setComments = true;
			if(contacts == null || contacts.Count == 0) {
				return result;
			}
			if(searchMode == ROLODEX_SEARCH_MODE.SEARCH_ADDRESS) {
				List<RolodexRecord> drs = contacts.Where(a => a.masterIdx == -1 && a.AddressLine1.Trim().ToLower().StartsWith(selection)).ToList();
				int count = drs.Count;
				if(count == 0) {
					return result;
				}
				if(count == 1) {
					return FindDataRowWithAddress(selection, drs);
				}
				// With several address matches, a caller-supplied name can settle the choice
				// without showing the dialog.
				if(!string.IsNullOrEmpty(name)) {
					RolodexRecord dr = FindDataRowWithAddressAndName(selection, name, drs);
					if(dr != null) {
						return dr;
					}
				}
				// The dialog blocks until closed, so this method needs a UI thread. The chosen
				// name is matched exactly and case-sensitively after trimming.
				ChooseSingleAddressDialog addresses = new ChooseSingleAddressDialog(selection, drs);
				if(addresses.ShowDialog() == DialogResult.OK) {
					return FindDataRowWithAddressAndName(selection, addresses.selectedName, drs);
				}
				setComments = false;
				return result;
			}
			if(searchMode == ROLODEX_SEARCH_MODE.SEARCH_CONTACTNAME) {
				// first check to see if this contact name exactly matches only ONE contact in the Rolodex.
				// that will be the contact we display in the textbox. If there are more than one contact 
				// with the same name, we'll pop up a dialog box for the user to choose one.
				if(contacts.Where(
					a => 
					(a.masterIdx == -1 && a.Name.Trim().ToLower() == selection) ||
					(a.masterIdx != -1 && a.Department.Trim().ToLower() == selection)
					).Count() == 1) {
					return contacts.Where(
						a =>
						(a.masterIdx == -1 && a.Name.Trim().ToLower() == selection) ||
						(a.masterIdx != -1 && a.Department.Trim().ToLower() == selection)
						).FirstOrDefault();
				}
				var drs = contacts.Where(
					a =>
					(a.masterIdx == -1 && a.Name.Trim().ToLower().StartsWith(selection)) ||
					(a.masterIdx != -1 && a.Department.Trim().ToLower().StartsWith(selection))
					).ToList(); // drs == DataRow(s) that start with string
				int count = drs.Count;
				if(count == 0) {
					return result;
				}
				if(count == 1) {
					return drs.ToList()[0];
				}
				ChooseSingleAddressDialog addresses = new ChooseSingleAddressDialog(selection, drs);
				if(addresses.ShowDialog() == DialogResult.OK) {
					return FindDataRowWithAddressAndName(selection, addresses.selectedName, drs);
				}
				setComments = false;
				return result;
			}
			// Only rows with a non-blank speed code take part, and a department row can match
			// through its own code.
			if(contacts.Where(a => !string.IsNullOrWhiteSpace(a.speedCode) && a.speedCode.Trim().ToLower() == selection).Count() == 1) {
				return contacts.Where(a => !string.IsNullOrWhiteSpace(a.speedCode) && a.speedCode.Trim().ToLower() == selection).FirstOrDefault();
			}
			var speedDrs = contacts.Where(a => !string.IsNullOrWhiteSpace(a.speedCode) && a.speedCode.Trim().ToLower().StartsWith(selection)).ToList(); // DataRows that start with selection
			int speedCount = speedDrs.Count;
			if(speedCount == 0) {
				return result;
			}
			if(speedCount == 1) {
				return speedDrs.ToList()[0];
			}
			ChooseSingleAddressDialog speedAddresses = new ChooseSingleAddressDialog(selection, speedDrs);
			if(speedAddresses.ShowDialog() == DialogResult.OK) {
				return FindDataRowWithAddressAndName(selection, speedAddresses.selectedName, speedDrs);
			}
			setComments = false;
			return result;
		}

		/// <summary>
		/// The first check looks only at the address, so most non-matching addresses return early.
		/// A row is then returned only if address, city, state and zip all match, ignoring case and
		/// outer spaces, and it has a pre-plan file.
		/// </summary>
		public string GetPrePlanFile(string address, string city, string state, string zip) {
			string result = string.Empty;
			if(contacts == null || contacts.Count == 0) {
				return result;
			}
			if(contacts.Where(dr1 => dr1.masterIdx == -1 && dr1.AddressLine1.ToLower().Trim() == address.ToLower().Trim() && !string.IsNullOrEmpty(dr1.PrePlanFile)).Count() == 0) {
				return result;
			}		
			var rows = contacts.Where(a => a.masterIdx == -1 &&
										   a.AddressLine1.Trim().ToLower() == address.Trim().ToLower() &&
										   a.City.ToLower().Trim() == city.ToLower().Trim() &&
										   a.State.ToLower().Trim() == state.ToLower().Trim() &&
										   a.Zip.ToLower().Trim() == zip.ToLower().Trim() &&
										   !string.IsNullOrEmpty(a.PrePlanFile)
										   ).ToList();
			if(rows.Count() > 0) {
				return rows[0].PrePlanFile.Trim();
			}
			return result;
		}

		/// <summary>
		/// Prefers a row whose address equals the search text; otherwise it returns the first row,
		/// so a prefix such as "100 ma" still resolves when it is the only candidate.
		/// </summary>
		private RolodexRecord FindDataRowWithAddress(string searchAddress, List<RolodexRecord> rows) {
			RolodexRecord result = rows.Where(dr => dr.AddressLine1.ToLower().Trim() == searchAddress.ToLower().Trim()).FirstOrDefault();
			if(result != null) {
				return result;
			}
			if(rows.Count > 0) {
				return rows[0];
			}
			return null;
		}

		/// <summary>
		/// Returns the first row in list order whose facility name or department name equals the
		/// given name, comparing case-sensitively after trimming.
		/// </summary>
		private RolodexRecord FindDataRowWithAddressAndName(string address, string name, List<RolodexRecord> rows) {
			foreach(var row in rows) {
				if(row.masterIdx == -1 && row.Name.Trim() == name.Trim()) {
					return row;
				}
				if(row.masterIdx != -1 && row.Department.Trim() == name.Trim()) {
					return row;
				}
			}
			return null;
		}

		/// <summary>
		/// Overwrites the whole file with one hint per line, in collection order, so the most
		/// recent hint comes first.
		/// </summary>
		private void UpdateHintFile() {
			using(StreamWriter sw = new StreamWriter(hintFileName, false)) {
				foreach(string s in hints) {
					sw.WriteLine(s);
				}
			}
		}


		/// <summary>
		/// Moves the applied hint to the front and trims the list to maxHints. With 10 entries and
		/// maxHints 10, adding a new one drops the last. A list read from a table (maxHints 0) has
		/// no maximum and is not trimmed.
		/// </summary>
		public void NewHintApplied(string s) {
			foreach(var t in hints) {
				if((string)t == s.Trim()) {
					// The loop must stop here, because removing an item while enumerating would
					// make the next iteration throw.
					hints.Remove(s);
					break;
				}
			}
			hints.Insert(0, s);
			while(maxHints > 0 && hints.Count > maxHints) {
				hints.RemoveAt(hints.Count - 1);
			}
		}
	}

	/// <summary>
	/// A copy of a contact with its text fields trimmed, as returned by GetContactRowFromSelection.
	/// AddressLine1 may carry a "#suite" suffix.
	/// </summary>
	public class RolodexRow {
		public string AddressLine1 { get; set; }
		public string Name { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Zip { get; set; }
		public string Phone { get; set; }
		public string PhExt { get; set; }
		public string SpecialNotes { get; set; }
	}
}
