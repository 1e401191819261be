/*
 * Declares the MessagePack key layout of a token: its type at key 0, the compressed value segments
 * at key 1, and the compressed identifier at key 2.
 */
using System.Collections.Generic;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using MessagePack;

namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    [MessagePackObject]
    public class Token
    {
        [Key(0)]
        public TokenType TokenType { get; set; }

        [Key(1)]
        public IEnumerable<string> ValueCompressed { get; set; } = new List<string>();

        [Key(2)]
        public string TokenIdCompressed { get; set; }
    }
}
