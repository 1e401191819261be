namespace callerio.biOnyx.Mobile.Common.Commands
{
    /// <summary>
    /// Marks an object that owns commands built with
    /// <see cref="CommandExecutionContextExtensions.CreateCommand(ICommandExecutionContext, System.Func{System.Threading.Tasks.Task}, System.Func{bool})"/>.
    /// </summary>
    public interface ICommandExecutionContext
    {
    }
}
