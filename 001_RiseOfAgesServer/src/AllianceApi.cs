/*
 * Holds alliance settings as public constants: a version label and numeric limits that other code
 * reads directly.
 */
using System;

namespace RiseOfAges.Server
{
    public static class AllianceApi
    {
        public const string Version = "v1";
        public const int MinimumEra = 3;
        public const int DefaultMemberLimit = 10;
        public const int MaxWarsPerDay = 3;
        public const int MaxOpponentBattlesPerSeason = 3;
    }
}
