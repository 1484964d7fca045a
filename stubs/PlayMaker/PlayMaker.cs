// Stand-in for PlayMaker (not PlayMaker's code): the state action base class, the Fsm variable
// types and the attributes that the actions under src/ use. PlayMaker itself enters an action's
// state; here the host calls Enter, then OnUpdate each frame until Finished.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        /// <summary>Set by Finish; the host stops updating the action then.</summary>
        public bool Finished { get; private set; }

        /// <summary>What PlayMaker does when the action's state is entered: unfinished, then OnEnter.</summary>
        public void Enter()
        {
            Finished = false;
            OnEnter();
        }

        public virtual void Reset()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public void Finish()
        {
            Finished = true;
        }
    }

    public class FsmInt
    {
        public int Value;

        public static implicit operator FsmInt(int value)
        {
            return new FsmInt { Value = value };
        }
    }

    public class FsmBool
    {
        public bool Value;
    }

    public class FsmString
    {
        public string Value;
    }

    public class FsmGameObject
    {
        public GameObject Value;
    }

    public class FsmOwnerDefault
    {
    }

    public enum ActionCategory
    {
        Game,
        Steam
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(ActionCategory category)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}
