namespace Subtitles2 {
    public class PlayerBinding {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string name;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Phase binding;

        public PlayerBinding(string name, Phase binding) {
            SetName(name);
            SetBinding(binding);
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        public string GetName() {
            return this.name;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        private void SetName(string value) {
            this.name = value;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        public Phase GetBinding() {
            return this.binding;
        }

        [System.Runtime.CompilerServices.CompilerGenerated]
        private void SetBinding(Phase value) {
            this.binding = value;
        }
    }
}
