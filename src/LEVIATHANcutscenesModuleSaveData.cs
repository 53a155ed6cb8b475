/*
 * Empty save data type that the module registers; it holds no fields.
 */
namespace Celeste.Mod.LEVIATHANcutscenes;

public class LEVIATHANcutscenesModuleSaveData : EverestModuleSaveData {
}
