/*
 * Empty session type that the module registers; nothing is stored per session.
 */
namespace Celeste.Mod.LEVIATHANcutscenes;

public class LEVIATHANcutscenesModuleSession : EverestModuleSession {
}
