/*
 * Base for plain objects that register with the core when constructed and are ticked while
 * enabled.
 */
namespace ZalvaTor.Core {
    public abstract class CoreComponent {
        public bool Enabled { get; set; }

        public CoreComponent() {
            AwesomeCore core = AwesomeCore.Instance;
            core.AddComponent(this);
        }

        public virtual void Update() { }
    }
}
