using System;
using System.Collections.Generic;
using System.Linq;

namespace CalviTor.Patch.Core.Client.Base
{
    /// <summary>
    /// Runs the registered update steps in order on the calling thread (a worker). PerformedStep is
    /// raised on the main thread, through the dispatcher, after each step.
    /// </summary>
    public class UpdateRunner
    {
        private readonly List<IUpdater> _steps = new List<IUpdater>();

        public event EventHandler<IUpdater> PerformedStep;

        public void Add(IUpdater step)
        {
            _steps.Add(step);
        }

        public long GetProgressAmount()
        {
            return _steps.Sum(s => s.ProgressRangeAmount());
        }

        public void Run()
        {
            foreach (var step in _steps)
            {
                step.Update();
                LauncherManager.Instance.Dispatcher.Invoke(() => PerformedStep?.Invoke(this, step));
            }
        }
    }
}
