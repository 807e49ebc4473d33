// Stand-in for Animancer, which no registry serves: a state whose clip plays on at Speed between frames, as its graph does.
namespace Animancer;

public class AnimancerState
{
    float time, speed = 1f, since = UnityEngine.Time.time;
    public object Key;
    public bool IsLooping;
    public float Time => time + speed * (UnityEngine.Time.time - since);
    public float Speed { get => speed; set { time = Time; since = UnityEngine.Time.time; speed = value; } }
}
