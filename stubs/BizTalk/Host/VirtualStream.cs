// Stand-in for BizTalk Server's Microsoft.BizTalk.Streaming.VirtualStream, a seekable stream for
// message data; this one always stays in memory.
using System.IO;

namespace Microsoft.BizTalk.Streaming
{
    public class VirtualStream : MemoryStream
    {
    }
}
