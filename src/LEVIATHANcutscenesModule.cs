using Celeste.Mod.LEVIATHANcutscenes.Cutscenes;
using Monocle;
using System;

namespace Celeste.Mod.LEVIATHANcutscenes;

public class LEVIATHANcutscenesModule : EverestModule {
    public static LEVIATHANcutscenesModule Instance { get; private set; }

    public override Type SettingsType => typeof(LEVIATHANcutscenesModuleSettings);
    public static LEVIATHANcutscenesModuleSettings Settings => (LEVIATHANcutscenesModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(LEVIATHANcutscenesModuleSession);
    public static LEVIATHANcutscenesModuleSession Session => (LEVIATHANcutscenesModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(LEVIATHANcutscenesModuleSaveData);
    public static LEVIATHANcutscenesModuleSaveData SaveData => (LEVIATHANcutscenesModuleSaveData) Instance._SaveData;

    public LEVIATHANcutscenesModule() {
        Instance = this;
#if DEBUG
        // debug builds: use verbose logging
        Logger.SetLogLevel(nameof(LEVIATHANcutscenesModule), LogLevel.Verbose);
#else
        // release builds: use info logging to reduce spam in log files
        Logger.SetLogLevel(nameof(LEVIATHANcutscenesModule), LogLevel.Info);
#endif
    }

    public override void Load() {
    }

    public override void Unload() {
    }

}
