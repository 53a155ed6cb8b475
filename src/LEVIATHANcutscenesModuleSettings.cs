/*
 * Empty settings type that the module registers; it exposes no options.
 */
namespace Celeste.Mod.LEVIATHANcutscenes;

public class LEVIATHANcutscenesModuleSettings : EverestModuleSettings {
}
