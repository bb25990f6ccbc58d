/*
 * Reads a binary grid of countries and square cells of the Earth from StreamingAssets and keeps
 * one copy for the whole process. Load never throws: a missing file, wrong header, unsupported
 * version or any read exception yields an empty grid whose Error holds a message, and LoadCached
 * caches that result like a good one, so a failed load is not retried. The constructor indexes
 * countries and squares by Id with ordinal comparison; on duplicate ids the later entry replaces
 * the earlier in the dictionary while both stay in the arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace RiseOfAges.Unity
{
    public sealed class EarthGeoGrid
    {
        private static EarthGeoGrid _cached;

        private EarthGeoGrid(EarthGeoCountry[] countries, EarthGeoSquare[] squares, string error)
        {
            Countries = countries ?? Array.Empty<EarthGeoCountry>();
            Squares = squares ?? Array.Empty<EarthGeoSquare>();
            Error = error ?? string.Empty;
            CountryById = new Dictionary<string, EarthGeoCountry>(StringComparer.Ordinal);
            SquareById = new Dictionary<string, EarthGeoSquare>(StringComparer.Ordinal);
            for (int i = 0; i < Countries.Length; i++)
            {
                CountryById[Countries[i].Id] = Countries[i];
            }
            for (int i = 0; i < Squares.Length; i++)
            {
                SquareById[Squares[i].Id] = Squares[i];
            }
        }

        public EarthGeoCountry[] Countries { get; }
        public EarthGeoSquare[] Squares { get; }
        public Dictionary<string, EarthGeoCountry> CountryById { get; }
        public Dictionary<string, EarthGeoSquare> SquareById { get; }
        public string Error { get; }
        /// <summary>
        /// A grid counts as loaded only with no error and at least one square, so a readable file
        /// with zero squares still reports not loaded.
        /// </summary>
        public bool IsLoaded { get { return Squares.Length > 0 && Error.Length == 0; } }

        public static EarthGeoGrid LoadCached()
        {
            if (_cached != null)
            {
                return _cached;
            }

            _cached = Load();
            return _cached;
        }

        /// <summary>
        /// Layout, little-endian as BinaryReader reads it: 8 ASCII bytes ROAEARTH, an int32 version
        /// that must be 1, an int32 cell size, an int32 country count followed by each country's
        /// four strings and square count, then an int32 square count followed by each square's id,
        /// country id, longitude, latitude, coastal flag, neighbour count and neighbour ids. Fields
        /// must be read in exactly this order since nothing in the stream marks their boundaries.
        /// </summary>
        private static EarthGeoGrid Load()
        {
            try
            {
                string path = Path.Combine(
                    Application.streamingAssetsPath,
                    "RiseOfAges",
                    "Earth",
                    "earth_grid_v1.bytes");
                if (!File.Exists(path))
                {
                    return new EarthGeoGrid(Array.Empty<EarthGeoCountry>(), Array.Empty<EarthGeoSquare>(), "Файл карты Земли не найден: " + path);
                }

                using (FileStream stream = File.OpenRead(path))
                using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
                {
                    // ReadBytes returns fewer bytes at end of file instead of throwing, so a file
                    // shorter than 8 bytes fails this check rather than reaching the catch.
                    string magic = Encoding.ASCII.GetString(reader.ReadBytes(8));
                    if (!string.Equals(magic, "ROAEARTH", StringComparison.Ordinal))
                    {
                        return new EarthGeoGrid(Array.Empty<EarthGeoCountry>(), Array.Empty<EarthGeoSquare>(), "Файл карты Земли имеет неизвестный формат.");
                    }

                    int version = reader.ReadInt32();
                    if (version != 1)
                    {
                        return new EarthGeoGrid(Array.Empty<EarthGeoCountry>(), Array.Empty<EarthGeoSquare>(), "Файл карты Земли имеет неподдерживаемую версию: " + version);
                    }

                    int cellDegreesTimes100 = reader.ReadInt32();
                    int countryCount = reader.ReadInt32();
                    // A negative count becomes an empty array; nothing is read for it and reading
                    // continues with the next field.
                    EarthGeoCountry[] countries = new EarthGeoCountry[Math.Max(0, countryCount)];
                    for (int i = 0; i < countries.Length; i++)
                    {
                        countries[i] = new EarthGeoCountry(
                            ReadString(reader),
                            ReadString(reader),
                            ReadString(reader),
                            ReadString(reader),
                            reader.ReadInt32());
                    }

                    int squareCount = reader.ReadInt32();
                    EarthGeoSquare[] squares = new EarthGeoSquare[Math.Max(0, squareCount)];
                    for (int i = 0; i < squares.Length; i++)
                    {
                        string id = ReadString(reader);
                        string countryId = ReadString(reader);
                        int lonTimes100 = reader.ReadInt32();
                        int latTimes100 = reader.ReadInt32();
                        // Stored as a whole int32; any nonzero value means true.
                        bool coastal = reader.ReadInt32() != 0;
                        int neighborCount = reader.ReadInt32();
                        string[] neighbors = new string[Math.Max(0, neighborCount)];
                        for (int j = 0; j < neighbors.Length; j++)
                        {
                            neighbors[j] = ReadString(reader);
                        }

                        squares[i] = new EarthGeoSquare(
                            id,
                            countryId,
                            lonTimes100,
                            latTimes100,
                            coastal,
                            neighbors,
                            cellDegreesTimes100);
                    }

                    return new EarthGeoGrid(countries, squares, string.Empty);
                }
            }
            catch (Exception ex)
            {
                return new EarthGeoGrid(Array.Empty<EarthGeoCountry>(), Array.Empty<EarthGeoSquare>(), "Карта Земли не прочитана: " + ex.Message);
            }
        }

        /// <summary>
        /// Strings are an int32 byte length followed by that many UTF-8 bytes; a zero or negative
        /// length reads no bytes and gives an empty string, and a length past the end of the file
        /// reads only what remains.
        /// </summary>
        private static string ReadString(BinaryReader reader)
        {
            int bytes = reader.ReadInt32();
            if (bytes <= 0)
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(reader.ReadBytes(bytes));
        }
    }

    /// <summary>
    /// Null strings become empty and a negative square count becomes zero, so consumers need no
    /// null checks on country fields.
    /// </summary>
    public readonly struct EarthGeoCountry
    {
        public EarthGeoCountry(string id, string displayName, string continent, string capitalSquareId, int squareCount)
        {
            Id = id ?? string.Empty;
            DisplayName = displayName ?? string.Empty;
            Continent = continent ?? string.Empty;
            CapitalSquareId = capitalSquareId ?? string.Empty;
            SquareCount = Math.Max(0, squareCount);
        }

        public string Id { get; }
        public string DisplayName { get; }
        public string Continent { get; }
        public string CapitalSquareId { get; }
        public int SquareCount { get; }
    }

    public readonly struct EarthGeoSquare
    {
        public EarthGeoSquare(string id, string countryId, int lonTimes100, int latTimes100, bool coastal, string[] neighbors, int cellDegreesTimes100)
        {
            Id = id ?? string.Empty;
            CountryId = countryId ?? string.Empty;
            LonTimes100 = lonTimes100;
            LatTimes100 = latTimes100;
            Coastal = coastal;
            Neighbors = neighbors ?? Array.Empty<string>();
            // Floored at 1 so a zero or negative cell size from the file is not passed on.
            CellDegreesTimes100 = Math.Max(1, cellDegreesTimes100);
        }

        public string Id { get; }
        public string CountryId { get; }
        public int LonTimes100 { get; }
        public int LatTimes100 { get; }
        public bool Coastal { get; }
        public string[] Neighbors { get; }
        public int CellDegreesTimes100 { get; }
        /// <summary>
        /// Coordinates are kept as hundredths: LonTimes100 -7425 gives Longitude -74.25.
        /// </summary>
        public float Longitude { get { return LonTimes100 / 100f; } }
        public float Latitude { get { return LatTimes100 / 100f; } }
    }
}
