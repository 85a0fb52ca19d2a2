using System;

namespace BRABEVIO.ProcessCommon.Win32
{
    public class Win32ProcessPriorityClass
    {
        /// <summary>
        /// Test whether a priority class string is valid
        /// </summary>
        /// <param name="priorityClass">the string to test</param>
        /// <returns>true if valid, false otherwise</returns>
        public static bool IsValidPriorityClass(string priorityClass)
        {
            // Case-insensitive; a null argument throws NullReferenceException, it does not return
            // false.
            switch (priorityClass.ToLower())
            {
                case "low":
                case "belownormal":
                case "normal":
                case "abovenormal":
                case "high":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Set the priority class for the current process based on string values
        /// </summary>
        /// <param name="priorityClass">"low", "belownormal", "normal", "abovenormal", or "high"</param>
        /// <returns>true on success, false on failure</returns>
        public static bool SetPriorityClass(string priorityClass)
        {
            // Unlike the call inside the try, this throws on null and is not turned into false.
            string lowerPriorityClass = priorityClass.ToLower();
            try
            {
                System.Diagnostics.ProcessPriorityClass priority;
                switch (lowerPriorityClass)
                {
                    case "low":
                        // "low" maps to Idle, the lowest class, not to BelowNormal.
                        priority = System.Diagnostics.ProcessPriorityClass.Idle;
                        break;
                    case "belownormal":
                        priority = System.Diagnostics.ProcessPriorityClass.BelowNormal;
                        break;
                    case "normal":
                        priority = System.Diagnostics.ProcessPriorityClass.Normal;
                        break;
                    case "abovenormal":
                        priority = System.Diagnostics.ProcessPriorityClass.AboveNormal;
                        break;
                    case "high":
                        priority = System.Diagnostics.ProcessPriorityClass.High;
                        break;
                    default:
                        return false;
                }
                // Raising the class to High can fail without enough rights; the exception is
                // caught and false is returned.
                System.Diagnostics.Process.GetCurrentProcess().PriorityClass = priority;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a string describing the current priority class
        /// </summary>
        /// <returns>"Low", "Below Normal", "Normal", "Above Normal", "High", "Unknown"</returns>
        public static string GetPriorityClass()
        {
            try
            {
                // RealTime and any other class not listed here read back as "Unknown".
                switch (System.Diagnostics.Process.GetCurrentProcess().PriorityClass)
                {
                    case System.Diagnostics.ProcessPriorityClass.Idle:
                        return "Low";
                    case System.Diagnostics.ProcessPriorityClass.BelowNormal:
                        return "Below Normal";
                    case System.Diagnostics.ProcessPriorityClass.Normal:
                        return "Normal";
                    case System.Diagnostics.ProcessPriorityClass.AboveNormal:
                        return "Above Normal";
                    case System.Diagnostics.ProcessPriorityClass.High:
                        return "High";
                    default:
                        return "Unknown";
                }
            }
            catch
            {
                // Any failure reading the priority is reported as "Unknown" rather than thrown.
                return "Unknown";
            }
        }
    }
}
