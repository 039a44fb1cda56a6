// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes are builders registered by the host, loaded at the start of the next frame.
namespace UnityEngine.SceneManagement;

public struct Scene
{
    internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    public string name { get; }
    public int buildIndex { get; }
}

public static class SceneManager
{
    public static Scene GetActiveScene() => EngineHost.activeScene;
    public static void LoadScene(int sceneBuildIndex) => Queue(sceneBuildIndex, sceneBuildIndex.ToString());
    public static void LoadScene(string sceneName) => Queue(IndexOf(sceneName), sceneName);
    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Queue(sceneBuildIndex, sceneBuildIndex.ToString());
    public static AsyncOperation LoadSceneAsync(string sceneName) => Queue(IndexOf(sceneName), sceneName);

    static int IndexOf(string name) => EngineHost.scenes.FindIndex(s => s.Key == name);

    /// <summary>The load happens at the start of the next frame; isDone once it has.</summary>
    static AsyncOperation Queue(int index, string what)
    {
        if (index < 0 || index >= EngineHost.scenes.Count)
        {
            Debug.LogError("Scene '" + what + "' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }
        EngineHost.pendingScene = index;
        AsyncOperation op = new();
        EngineHost.pendingOps.Add(op);
        return op;
    }
}
