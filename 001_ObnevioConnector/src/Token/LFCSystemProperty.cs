/*
 * System properties a token may name, grouped as date and time with GCount, entry and parent, and
 * user; numbered Date 0 to UserSid 11.
 */
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;
using System;
using System.Management;

namespace Obnevio.Connector.Token
{
    public enum LFCSystemProperty
    {
        Date,
        Time,
        DateTime,
        GCount,

        EntryId,
        EntryName,
        EntryUuid,
        ParentId,
        ParentName,
        ParentUuid,

        UserName,
        UserSid
    }
}
