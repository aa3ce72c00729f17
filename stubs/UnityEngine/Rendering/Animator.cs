// Stand-in for UnityEngine.Animator: no animation runs; Play and Rebind are accepted and do nothing.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public void Play(string stateName)
        {
        }

        public void Rebind()
        {
        }
    }
}
