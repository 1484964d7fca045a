using HutongGames.PlayMaker;

namespace WelneNo
{
    /// <summary>
    /// Base of the save and load actions: entering the state runs _OnEnter.
    /// </summary>
    public abstract class PausableFSMStateAction : FsmStateAction
    {
        public override void OnEnter()
        {
            _OnEnter();
        }

        public virtual void _OnEnter()
        {
        }
    }
}
