/*
 * Example component that posts a random log, warning or error at random intervals through the
 * MonoBehaviour extension methods. Integer Random.Range(0, 3) excludes its upper bound, so each of
 * the three cases is equally likely.
 */
using UnityEngine;

namespace Peldedex.Logs.Examples
{
    public class LogSample : MonoBehaviour
    {
        [SerializeField] private float _minRange = 0.5f;
        [SerializeField] private float _maxRange = 4f;

        /// <summary>
        /// Starts at zero, so the first post fires on the first frame where Time.time is above
        /// zero.
        /// </summary>
        private float _nextPost;

        // Update is called once per frame
        private void Update()
        {
            if (_nextPost < Time.time)
            {
                var choice = Random.Range(0, 3);
                switch (choice)
                {
                    case 0:
                        this.PostLog("Random log at timestamp {0}", Time.time);
                        break;
                    case 1:
                        this.PostWarning("Random warning at timestamp {0}", Time.time);
                        break;
                    case 2:
                        this.PostError("Random error at timestamp {0}", Time.time);
                        break;
                }

                // Schedules from the current time; at 10 s with a roll of 2.3, the next post fires
                // once Time.time passes 12.3.
                _nextPost = Time.time + Random.Range(_minRange, _maxRange);
            }
        }
    }
}
