// A session of the game as the host starts it, in a data folder of its own; the engine is global, so tests run one at a time.
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class Session : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "peldedex-tests", Guid.NewGuid().ToString("N"));

        protected Session()
        {
            UnityEngine.Application.Root = DataFolder;
            Host.Game.Boot();
        }

        public void Dispose()
        {
            StandIn.Engine.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
