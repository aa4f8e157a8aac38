using System;
using System.Collections.Generic;
using UnityEngine;

namespace OpenCity.World.Streaming.Level
{
    /// <summary>
    /// A level read from its text: the first line is the chunk size in world units, each further
    /// line a row of chunk names, "." for none. Row r, column c covers world x from c * size and z
    /// from r * size.
    /// </summary>
    public class ChunkLevel
    {
        public float ChunkSize { get; private set; }
        public List<string[]> Rows { get; private set; }

        public ChunkLevel(string text)
        {
            string[] lines = text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            ChunkSize = float.Parse(lines[0].Trim(), System.Globalization.CultureInfo.InvariantCulture);

            Rows = new List<string[]>();
            for (int i = 1; i < lines.Length; i++)
            {
                Rows.Add(lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// World point of a position counted in chunks, e.g. (1.5, 2) with size 100 is (150, 0, 200).
        /// </summary>
        public Vector3 GetWorldPosition(Vector2 chunkPosition)
        {
            return new Vector3(chunkPosition.x * ChunkSize, 0f, chunkPosition.y * ChunkSize);
        }
    }
}
