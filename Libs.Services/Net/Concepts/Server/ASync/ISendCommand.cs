/*
 * Contract for queuing a command to a player by id and withdrawing it.
 */
using Libs.Services.Net.Concepts.Facade;

namespace Libs.Services.Net.Concepts.Server.ASync
{
    public interface ISendCommand
    {
        void SendCommand(int playerId, ICommand command);
        void RemoveCommand(int playerId, ICommand command);
    }
}
