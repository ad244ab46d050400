using System;

namespace Lannetra.Components.ElsterFalconDataServer
{
    public interface IFalconDataServer : IDisposable
    {
        /// <summary>
        /// Opens the database; ArgumentException if the file is no falcon database.
        /// </summary>
        void Initialize();

        void ClearDatabase();
    }
}
