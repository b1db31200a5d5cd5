namespace Mddso.Common.Models.Users;

/// <summary>
/// Which user query GetUsersEvent asks for; its numbers travel in the message. The library names no value.
/// </summary>
public enum UsersQueryType
{
}
