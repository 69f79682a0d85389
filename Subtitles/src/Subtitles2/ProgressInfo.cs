/*
 * Holds a serializable progress report with a string code and an integer percent under the JSON
 * keys "code" and "percent". Neither setter checks its value, so percent is not held to any range.
 */
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Subtitles2 {
    [DataContract]
    public class ProgressInfo {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string code;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int percent;

        [DataMember(Name = "code")]
        public string Code {
            get {
                return this.code;
            }
            set {
                this.code = value;
            }
        }

        [DataMember(Name = "percent")]
        public int Percent {
            get {
                return this.percent;
            }
            set {
                this.percent = value;
            }
        }
    }
}
