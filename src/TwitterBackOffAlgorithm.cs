/*
 * Computes reconnect waits in milliseconds that grow with each consecutive error and reset on
 * success. The network preset grows linearly, 250, 500, 750 and so on up to 16000. The HTTP preset
 * doubles, 10000, 20000, 40000, 80000, 160000, then clamps to 240000.
 */
namespace Ixrodor.Providers.Twitter {
    /// <summary>
    /// http://dev.twitter.com/pages/streaming_api_concepts#reconnecting
    /// </summary>
    public class TwitterBackOffAlgorithm {
        private readonly int initialWait;
        private readonly int maximumWait;

        private readonly int exponential;
        private readonly int linear;

        /// <summary>
        /// current is the last returned wait, with 0 meaning no error since the last success; chain
        /// counts the errors since then.
        /// </summary>
        private int current;
        private int chain;

        public static TwitterBackOffAlgorithm CreateForNetworkError() {
            return new TwitterBackOffAlgorithm(250, 16000, 1, 250);
        }

        public static TwitterBackOffAlgorithm CreateForHttpError() {
            return new TwitterBackOffAlgorithm(10000, 240000, 2, 0);
        }

        private TwitterBackOffAlgorithm(int initialWait, int maximumWait, int exponential, int linear) {
            this.initialWait = initialWait;
            this.maximumWait = maximumWait;
            this.exponential = exponential;
            this.linear = linear;
        }

        public int CurrentWait {
            get { return this.current; }
        }

        public int ChainCount {
            get { return this.chain; }
        }

        public void RespondSuccess() {
            this.current = 0;
            this.chain = 0;
        }

        /// <summary>
        /// Each step multiplies by exponential, then adds linear, capping at maximumWait; once the
        /// cap is reached the wait no longer changes.
        /// </summary>
        public int RespondError() {
            chain++;
            if (this.current == 0) {
                return this.current = this.initialWait;
            }
            else if (this.current >= this.maximumWait) {
                return this.current;
            }
            else {
                this.current *= this.exponential;
                this.current += this.linear;
                if (this.current > this.maximumWait) this.current = this.maximumWait;
                return this.current;
            }
        }
    }
}
