// Stand-in for Dahua's NetSDKCS wrapper (a device SDK, not in the commit): the types that 007's callback
// delegates name. Nothing calls those delegates, so the types carry no members.
namespace NetSDKCS;

public struct NET_RECORDFILE_INFO
{
}

public enum EM_REALPLAY_DISCONNECT_EVENT_TYPE
{
}
