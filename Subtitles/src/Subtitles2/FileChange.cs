/*
 * Holds a file path and the kind of change seen on it. Both values are set once in the constructor
 * through private setters, and after that they can only be read back through GetPath and GetKind.
 * The fields are hidden from the debugger's variable view, so inspect them through the getters.
 */
namespace Subtitles2 {
    public class FileChange {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string path;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private FileChangeKind kind;

        public FileChange(string path, FileChangeKind kind) {
            SetPath(path);
            SetKind(kind);
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        public string GetPath() {
            return this.path;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        private void SetPath(string value) {
            this.path = value;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        public FileChangeKind GetKind() {
            return this.kind;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        private void SetKind(FileChangeKind value) {
            this.kind = value;
        }
    }
}
