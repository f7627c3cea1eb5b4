// The location lists (division, district, thana) that the profile screen offers: a small fixed set.
using System.Linq;

namespace ApiServer
{
    internal static class Locations
    {
        private static readonly (int id, string name)[] DivisionRows = { (1, "Dhaka"), (2, "Chattogram") };
        private static readonly (int id, int division, string name)[] DistrictRows = { (11, 1, "Dhaka"), (12, 1, "Gazipur"), (21, 2, "Chattogram") };
        private static readonly (int id, int district, string name)[] ThanaRows = { (111, 11, "Dhanmondi"), (112, 11, "Mirpur"), (121, 12, "Tongi"), (211, 21, "Pahartali") };

        public static object[] Divisions() => DivisionRows.Select(d => (object)new { divisionId = d.id, divisionName = d.name }).ToArray();
        public static object[] Districts(int division) =>
            DistrictRows.Where(d => d.division == division).Select(d => (object)new { districtId = d.id, districtName = d.name }).ToArray();
        public static object[] Thanas(int district) =>
            ThanaRows.Where(t => t.district == district).Select(t => (object)new { thanaId = t.id, thanaName = t.name }).ToArray();

        public static int DistrictOf(int thana) => ThanaRows.FirstOrDefault(t => t.id == thana).district;
        public static int DivisionOf(int thana) => DistrictRows.FirstOrDefault(d => d.id == DistrictOf(thana)).division;
        public static string Name(int thana) => ThanaRows.FirstOrDefault(t => t.id == thana).name ?? "";
        public static string DistrictName(int thana) => DistrictRows.FirstOrDefault(d => d.id == DistrictOf(thana)).name ?? "";
        public static string DivisionName(int thana) => DivisionRows.FirstOrDefault(d => d.id == DivisionOf(thana)).name ?? "";
    }
}
