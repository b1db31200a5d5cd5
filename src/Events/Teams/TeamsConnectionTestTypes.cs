/*
 * Tells whether a Teams connection test is for adding or for updating a connection.
 */
namespace Mddso.Common.Events.Teams;

public enum TeamsConnectionTestTypes
{
    AddConnectionTest,
    UpdateConnectionTest
}
