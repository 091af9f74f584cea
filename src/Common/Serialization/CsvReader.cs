using System.Linq;

namespace Common.Serialization
{
    public static class CsvReader
    {
        /// <summary>
        /// grid[column, row], one row per line. The empty row after a last newline is kept; cells
        /// a row lacks are null.
        /// </summary>
        public static string[,] SplitCsvGrid(string csvText)
        {
            var lines = csvText.Replace("\r", string.Empty).Split('\n');
            var rows = lines.Select(l => l.Split(',')).ToArray();
            var grid = new string[rows.Max(r => r.Length), rows.Length];

            for (var row = 0; row < rows.Length; row++)
            {
                for (var column = 0; column < rows[row].Length; column++)
                {
                    grid[column, row] = rows[row][column];
                }
            }

            return grid;
        }
    }
}
