// A plain stand-in for the host's audio (FMOD Studio): only what the mod calls.
namespace FMOD.Studio;

public class EventInstance {
    public readonly string Path;

    public EventInstance(string path) {
        Path = path;
    }

    public void setParameterValue(string name, float value) => Celeste.Transcript.Print($"sound {Path} {name} = {value}");
}
