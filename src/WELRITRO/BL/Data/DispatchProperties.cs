using System;

namespace WELRITRO.BL.Data
{
    public class DispatchProperties<T> : DispatchPropertyBase
    {
		/// <summary>
		/// Keep track of the run (DispatchRun) that contains this Property so that we can set the DataUpdated flag.
		/// </summary>
		private DispatchRun parent;

		public T Value 
		{
			get;
			private set;
		}

		private DispatchProperties() {}

		public DispatchProperties(T value, DispatchRun parent, bool comingFromDatabase, string propertyName = null)
			: this()
		{
			this.Value = value;
			this.parent = parent;
			this.propName = propertyName;

			// Values read from the database are stamped with the current time; values set by the
			// app are stamped with MaxValue so that reads from the database never overwrite them
			// until they are written.
			if (comingFromDatabase)
			{
				this.lastUpdated = DateTime.Now;
			}
			else
			{
				this.lastUpdated = DateTime.MaxValue;
				parent.DataUpdated = true;
			}
		}

		public void UpdateFromApp(T value)
        {
            this.Value = value;
            this.lastUpdated = DateTime.MaxValue;
            this.parent.DataUpdated = true;
        }
                
        public void UpdateFromDatabase(T value, DateTime timeDataWasRead)
        {
            this.DebugProp();

            // Strictly greater than, so a value set by the app with MaxValue is never replaced.
            if (timeDataWasRead > this.lastUpdated)
            {
                this.Value = value;
                this.lastUpdated = timeDataWasRead;
            }
        }

		/// <summary>
		/// Changes the value without touching lastUpdated, so it keeps the same priority against
		/// database reads.
		/// </summary>
		public void ForceValue(T value)
		{
			this.Value = value;
			this.parent.DataUpdated = true;
		}

		/// <summary>
		/// Sets the lastUpdated value to DateTime.Now
		/// </summary>
		public void ResetTimeOnValue()
		{
			this.lastUpdated = DateTime.Now;
		}
	}

    public class DispatchPropertyBase
    {
		/// <summary>
		/// Contains the name of the property variable which is updated or modified. We keep track of this
		/// to facilitate debugging
		/// </summary>
		public string propName { get; protected set; }

		public DateTime lastUpdated { get; set; }

		public DispatchPropertyBase() { }

        public DispatchPropertyBase(DateTime lastUpdated)
        {
            this.lastUpdated = lastUpdated;
        }

        public void DataWrittenToDatabase(DateTime lastUpdated)
        {
            this.DebugProp();

            // Only lowers the stamp, for example from MaxValue to the write time, which allows
            // later reads from the database to apply again.
            if (this.lastUpdated > lastUpdated)
            {
                this.lastUpdated = lastUpdated;
            }
        }

        internal void DebugProp()
        {
        }
    }
}
