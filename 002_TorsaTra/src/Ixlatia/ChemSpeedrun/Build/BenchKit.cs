using Ixlatia.ChemSpeedrun.Devices;
using Ixlatia.ChemSpeedrun.Notebook;

namespace Ixlatia.ChemSpeedrun.Build
{
    /// <summary>
    /// Convenience bundle handed to build-in-code builders so the call sites
    /// read short, e.g. kit.Forge.Sphere(...).
    /// </summary>
    public class BenchKit
    {
        public readonly SpawnScope Scope;
        public readonly Forge Forge;
        public readonly UiForge Ui;
        public readonly DeviceFactory Devices;
        public readonly NotebookTheme Theme;

        /// <summary>
        /// Forge must be built before DeviceFactory, which takes it along with the UI forge.
        /// </summary>
        public BenchKit(SpawnScope scope, NotebookTheme theme)
        {
            Scope = scope;
            Theme = theme;
            Forge = new Forge(scope);
            Ui = new UiForge(scope, theme);
            Devices = new DeviceFactory(Forge, Ui, theme);
        }
    }
}
