/*
 * Adds no members; ReEncryptionCommandEvent registers it as a JSON derived type.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ReEncryption;

public class ReEncryptSsoEvent : ReEncryptionCommandEvent
{
}
