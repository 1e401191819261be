using System.Collections.Generic;

namespace callerio.biOnyx.Shared.Models.RuleSets
{
    /// <summary>
    /// An element of a device's rule logic: its type and parameters.
    /// </summary>
    public interface IRuleSetItem
    {
        string Type { get; }

        Dictionary<string, object> ToParameters();
    }

    /// <summary>
    /// What happened on the device (a finger matched, an input switched).
    /// </summary>
    public interface IRuleSetInput : IRuleSetItem
    {
    }

    /// <summary>
    /// A condition a rule must pass.
    /// </summary>
    public interface IRuleSetFilter : IRuleSetItem
    {
    }

    /// <summary>
    /// What the device does when a rule fires.
    /// </summary>
    public interface IRuleSetOutput : IRuleSetItem
    {
    }

    /// <summary>
    /// Edges of a digital input that can trigger a rule.
    /// </summary>
    public static class RuleSetTriggerTypes
    {
        public const string PosEdge = "PosEdge";
        public const string NegEdge = "NegEdge";
        public const string BothEdges = "BothEdges";
    }

    /// <summary>
    /// How the rule set is built.
    /// </summary>
    public enum RuleSetBuilderOptions
    {
        /// <summary>
        /// For a device in a cloud system: names of persons are left out of the device's rules.
        /// </summary>
        Default = 0,

        /// <summary>
        /// For a device in local mode, which writes its access logs itself: names stay in the rules.
        /// </summary>
        LocalMode = 1,
    }
}
