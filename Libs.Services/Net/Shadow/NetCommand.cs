/*
 * Command ids for the shadow protocol, grouped by direction bits. Server commands add an offset to
 * 0x40000000, client commands to 0x20000000, and generic ones to 0x60000000; FROMSERVER_ObjectNew,
 * for example, is 0x40000000 + 2000 = 0x400007D0.
 */
namespace Libs.Services.Net.Shadow
{
    /// <summary>
    /// Luna Command Identifiers
    /// </summary>
    internal enum NetCommand
    {
        // pseudo
        FROMSERVER = 0x40000000,
        FROMCLIENT = 0x20000000,
        /// <summary>
        /// GENERIC is both direction bits together: 0x40000000 plus 0x20000000.
        /// </summary>
        GENERIC = 0x60000000,

        FROMSERVER_Disconnect = FROMSERVER,
        FROMSERVER_Welcome = FROMSERVER + 1,
        FROMSERVER_DisconnectEx = FROMSERVER + 2,
        FROMSERVER_RequestStaticClassDef = FROMSERVER + 1000,
        FROMSERVER_ClassDefUpdate = FROMSERVER + 1001,
        FROMSERVER_ObjectNew = FROMSERVER + 2000,
        FROMSERVER_ObjectUpdate = FROMSERVER + 2001,
        FROMSERVER_ObjectRemove = FROMSERVER + 2002,

        FROMCLIENT_SendHello = FROMCLIENT + 4000,
        FROMCLIENT_SendStaticClassDefs = FROMCLIENT + 4001,

        GENERIC_SendProxyCallType1 = GENERIC + 8000,
        GENERIC_SendProxyCallType2 = GENERIC + 8001,
        GENERIC_SendProxyCallType3 = GENERIC + 8002,
        GENERIC_SendProxyCallType4 = GENERIC + 8003,

        /// <summary>
        /// Sync is 0x20000001, the same low value 1 as FROMSERVER_Welcome, and differs from it only
        /// in the direction bit.
        /// </summary>
        FROMCLIENT_Sync = FROMCLIENT + 1, // client->server timestamp

        NOP = GENERIC + 9999
    }
}
