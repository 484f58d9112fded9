// Stands in for the ASCOM Platform's ASCOM.Utilities assembly: the date conversion and the device
// Profile store that the driver uses. The store is one plain text file in the user's home folder,
// one "DeviceType<TAB>ID<TAB>Description" line per registered driver.
using System;
using System.IO;
using System.Linq;

namespace ASCOM.Utilities
{
    public class Util
    {
        public DateTime DateJulianToUTC(double julianDate)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(julianDate - 2440587.5);
        }
    }

    public class Profile : IDisposable
    {
        public static readonly string StorePath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ascom-profile.txt");

        public string DeviceType { get; set; }

        public void Register(string driverID, string description)
        {
            Unregister(driverID);
            File.AppendAllLines(StorePath, new[] { DeviceType + "\t" + driverID + "\t" + description });
        }

        public void Unregister(string driverID)
        {
            if (File.Exists(StorePath))
                File.WriteAllLines(StorePath, File.ReadAllLines(StorePath).Where(l => !l.StartsWith(DeviceType + "\t" + driverID + "\t")).ToArray());
        }

        public void Dispose()
        {
        }
    }
}
