using System;

namespace Lannetra.Components.ElsterInternals
{
    public static class Options
    {
        /// <summary>
        /// True while the PIN is stored only for an ELStAM change-list retrieval.
        /// </summary>
        public static bool IsElstamPinSetTemporarily { get; set; }

        /// <summary>
        /// The folder of the ERiC library; the program's folder unless set.
        /// </summary>
        public static string EricPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    }
}
