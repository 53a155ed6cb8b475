// A plain stand-in for the mod loader (Everest): only what the mod and its example call.
using System;

namespace Celeste.Mod {
    public abstract class EverestModule {
        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;
        public virtual Type SaveDataType => null;

        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public abstract void Load();

        public abstract void Unload();
    }

    public class EverestModuleSettings {
    }

    public class EverestModuleSession {
    }

    public class EverestModuleSaveData {
    }

    public enum LogLevel {
        Verbose,
        Info
    }

    public static class Logger {
        public static void SetLogLevel(string tag, LogLevel level) => Transcript.Print($"log level {tag} {level}");
    }
}

namespace Celeste.Mod.Entities {
    /// <summary>Names the custom events whose trigger starts the class it marks.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEventAttribute : Attribute {
        public readonly string[] IDs;

        public CustomEventAttribute(params string[] ids) {
            IDs = ids;
        }
    }
}
