/*
 * Body naming one message by its ID, alongside the usual identity fields.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public class ReadUserMessageRequest : JsonRequest
    {
        public uint messageID;

        public ReadUserMessageRequest(uint messageID)
        {
            this.messageID = messageID;
        }
    }
}
