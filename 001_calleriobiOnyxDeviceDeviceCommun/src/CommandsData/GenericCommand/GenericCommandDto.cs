/*
 * Command whose method name and parameters are chosen at run time, for requests that have no
 * dedicated DTO.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GenericCommand;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
internal sealed class GenericCommandDto : BaseCommandDto<object>
{
    public override string Method => CommandName;
        
    public string CommandName { get; }
        
    /// <summary>
    /// Both values are fixed at construction; Params is the object-typed member inherited from the
    /// base class.
    /// </summary>
    public GenericCommandDto(string commandName, object parameters)
    {
        CommandName = commandName;
        Params = parameters;
    }

}
