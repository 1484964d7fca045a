// Stand-in for PlayMaker (not PlayMaker's code): the global variables, which the game declares in
// PlayMaker's editor and the host declares here.
using System.Collections.Generic;
using HutongGames.PlayMaker;

public class PlayMakerGlobals
{
    public static PlayMakerGlobals Instance { get; } = new PlayMakerGlobals();

    public FsmVariables Variables { get; } = new FsmVariables();
}

namespace HutongGames.PlayMaker
{
    public class FsmVariables
    {
        private readonly Dictionary<string, FsmInt> intVariables = new Dictionary<string, FsmInt>();

        /// <summary>Declares the int variable, or sets it where it is declared already.</summary>
        public FsmInt DeclareFsmInt(string name, int value)
        {
            if (!intVariables.TryGetValue(name, out FsmInt variable))
                intVariables[name] = variable = new FsmInt();
            variable.Value = value;
            return variable;
        }

        /// <summary>The declared int variable, or null.</summary>
        public FsmInt FindFsmInt(string name)
        {
            intVariables.TryGetValue(name, out FsmInt variable);
            return variable;
        }
    }
}
