/*
 * Reads memory figures through WMI and decides whether the machine has enough installed memory.
 * GetMemoryInformation fills the static fields and formats them as one line of text.
 * HaveEnoughMemory fills them on first use and compares installed memory with the
 * MinMBMemForFontControl site parameter. When memory falls short and DevMsgForInsufficientMemory
 * allows it, it sends one developer message per process.
 */
using System;
using System.Management;

namespace WELRITRO.BL.Data
{
    public class MemoryRequirements
    {
        static private long totalMemory;
        static private long visibleMemory;
        static private long freeVisibleMemory;
        static private long virtualMemory;
        static private long freeVirtualMemory;
        static private long workingSet;
        static bool memoryFailSent = false;

        static public string GetMemoryInformation()
        {
            try
            {
                // WorkingSet is in bytes, so this gives KB, matching the KB label in the returned
                // text.
                workingSet = System.Environment.WorkingSet / 1024;

                ManagementObjectSearcher Search = new ManagementObjectSearcher();
                Search.Query = new ObjectQuery("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
                Search.Query = new ObjectQuery("SELECT Capacity FROM Win32_PhysicalMemory");

                // Each Win32_PhysicalMemory row is one memory module, and Capacity is in bytes, so
                // the loop sums the installed bytes.
                foreach (ManagementObject OBJ in Search.Get())
                {
                    UInt64 Cap = (UInt64)OBJ["Capacity"];
                    totalMemory += (long)Cap;
                }

                // Converts bytes to MB; for example, two 8 GB modules total 17179869184 bytes,
                // which becomes 16384.
                totalMemory = totalMemory / 1024 / 1024;

                ManagementObjectSearcher Query = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject operatingSystem in Query.Get())
                {
                    // Win32_OperatingSystem reports these sizes in kilobytes, so dividing by 1024
                    // gives MB.
                    visibleMemory = long.Parse(operatingSystem["TotalVisibleMemorySize"].ToString()) / 1024;
                    freeVisibleMemory = long.Parse(operatingSystem["FreePhysicalMemory"].ToString()) / 1024;
                    virtualMemory = long.Parse(operatingSystem["TotalVirtualMemorySize"].ToString()) / 1024;
                    freeVirtualMemory = long.Parse(operatingSystem["FreeVirtualMemory"].ToString()) / 1024;
                }
            }
            catch (Exception) { }

            // If WMI or parsing threw, the fields keep whatever they held, and the text is still
            // built from them.
            return "tMem:" + totalMemory.ToString() +
                "MB  visMem:" + visibleMemory.ToString() + "MB  freeVisMem:" + freeVisibleMemory.ToString()
                + "MB  virtMem:" + virtualMemory.ToString() + "MB  freeVirtMem:" + freeVirtualMemory.ToString()
                + "MB  workingSet:" + workingSet.ToString() + "KB ";
        }

        static public bool HaveEnoughMemory()
        {
            bool ok = false;
            // A zero total means memory has not been read yet, or the read found nothing, in which
            // case it is tried again on the next call.
            if (totalMemory == 0)
            {
                GetMemoryInformation();
            }
            // "4000" is passed as the default and only the first returned value is used; int.Parse
            // throws on text that isn't a whole number. For example, 4096 MB installed against
            // 4000 passes.
            int minMemory = int.Parse(SiteParameters.GetSiteParameterValue(0, "MinMBMemForFontControl", "4000")[0]);
            ok = (totalMemory >= minMemory);
            // memoryFailSent is set only after a message goes out, so while
            // DevMsgForInsufficientMemory is false the check repeats on every call.
            if (ok == false && memoryFailSent == false)
            {
                if (bool.Parse(SiteParameters.GetSiteParameterValue(0, "DevMsgForInsufficientMemory", "true")[0]))
                {
                    string s = System.Environment.MachineName + System.Environment.NewLine +
                        "InsufficientMemory on machine" + System.Environment.NewLine +
                        "Required Memory = " + minMemory.ToString() + "MB" + System.Environment.NewLine +
                        GetMemoryInformation();
                    DeveloperMessage.Create(LoggedInUser.UserName, 0, s);
                    memoryFailSent = true;
                }
            }
            return ok;
        }
    }
}
