/*
 * Makes a Windows restore point before a change, through Windows PowerShell. Windows makes at most
 * one restore point a day on its own terms, so one from the last 24 hours is kept instead.
 */
using System;
using System.Globalization;

namespace Sweepwise
{
    public class RestoreResult
    {
        /// <summary>
        /// A restore point was made or kept.
        /// </summary>
        public bool Ok { get; set; }

        /// <summary>
        /// Windows already had a restore point from the last 24 hours, and it was kept.
        /// </summary>
        public bool Recent { get; set; }

        /// <summary>
        /// What Windows said when it failed.
        /// </summary>
        public string Message { get; set; }
    }

    public static class RestorePoint
    {
        public static RestoreResult Create()
        {
            string output, error;
            if (Sys.PowerShell("Get-ComputerRestorePoint | ForEach-Object { $_.ConvertToDateTime($_.CreationTime).ToUniversalTime().ToString('o') }", out output, out error) != 0)
                return new RestoreResult { Message = error };
            DateTime cutoff = DateTime.UtcNow.AddHours(-24);
            foreach (string line in output.Split('\r', '\n'))
            {
                DateTime made;
                if (DateTime.TryParse(line.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out made) && made.ToUniversalTime() > cutoff)
                    return new RestoreResult { Ok = true, Recent = true };
            }
            if (Sys.PowerShell("Checkpoint-Computer -Description 'Sweepwise' -RestorePointType MODIFY_SETTINGS -ErrorAction Stop", out output, out error) != 0)
                return new RestoreResult { Message = error };
            return new RestoreResult { Ok = true };
        }
    }
}
