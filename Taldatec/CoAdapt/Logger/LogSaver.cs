using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Taldatec.CoAdapt.Data;
using UnityEngine;

namespace Taldatec.CoAdapt.Logger
{
    /// <summary>
    /// Writes a game's log into a folder of its own under <see cref="SAVE_PATH_LOGS"/>: the indicators at the start and
    /// at the end (log.json, with the elements built on each cell of the map), the two temperature maps and the pictures
    /// of the map; and packs that folder for sending.
    /// </summary>
    public static class LogSaver
    {
        public static string SAVE_PATH_LOGS => Application.persistentDataPath + "/Logs";

        /// <summary>The folder of the game started at that time.</summary>
        public static string GameFolder(DateTime gameStart)
        {
            // One folder per game start, to the second. CreateDirectory does nothing when the
            // folder exists, so the start and end writes share it.
            string folder = Path.Combine(SAVE_PATH_LOGS, gameStart.ToString("yyyy-MM-dd_HH-mm-ss"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void SaveLogs(string folder, Dictionary<string, string> startLog, Dictionary<string, string> endLog,
            Texture2D startHeatmap, Texture2D endHeatmap, Dictionary<Vector2Int, List<ID>> logGrid)
        {
            // Cells whose elements were all removed keep an empty list in the grid; they are left
            // out here.
            var grid = logGrid.Where(cell => cell.Value.Count > 0)
                .Select(cell => new { x = cell.Key.x, y = cell.Key.y, elements = cell.Value.Select(id => id.ToString()).ToArray() });
            var log = new { start = startLog, end = endLog, grid };
            File.WriteAllText(Path.Combine(folder, "log.json"), JsonConvert.SerializeObject(log, Formatting.Indented));
            File.WriteAllBytes(Path.Combine(folder, "start_heatmap.png"), startHeatmap.EncodeToPNG());
            File.WriteAllBytes(Path.Combine(folder, "end_heatmap.png"), endHeatmap.EncodeToPNG());
        }

        /// <summary>The folder's files as a zip archive.</summary>
        public static byte[] Zip(string folder)
        {
            using (var zip = new MemoryStream())
            {
                // leaveOpen is true so the stream can still be read once the archive is disposed.
                // Disposing the archive writes the zip's directory, so ToArray has to come after
                // it.
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(folder))
                    {
                        archive.CreateEntryFromFile(file, Path.GetFileName(file));
                    }
                }
                return zip.ToArray();
            }
        }
    }
}
