using System;

namespace Progression.Extras
{
    /// <summary>
    /// Estimates from the average rate since the first Update after Reset. An estimate is
    /// available once a second has passed and progress has moved.
    /// </summary>
    public class ETACalculator : IETACalculator
    {
        private DateTime _start;
        private float _startProgress = -1;
        private float _progress;

        public void Reset()
        {
            _startProgress = -1;
        }

        public void Update(float progress)
        {
            if (_startProgress < 0)
            {
                _start = DateTime.Now;
                _startProgress = progress;
            }
            _progress = progress;
        }

        public bool ETAIsAvailable =>
            _startProgress >= 0 && _progress > _startProgress && (DateTime.Now - _start).TotalSeconds >= 1;

        public TimeSpan ETR
        {
            get
            {
                var elapsed = (DateTime.Now - _start).TotalSeconds;
                var rate = (_progress - _startProgress) / elapsed;
                return TimeSpan.FromSeconds((1 - _progress) / rate);
            }
        }

        public DateTime ETA => DateTime.Now + ETR;
    }
}
