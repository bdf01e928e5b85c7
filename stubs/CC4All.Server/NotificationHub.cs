// Stand-in for the CC4All SignalR notification hub: tells a new connection "MySocketConnected" and lets it
// subscribe to rooms (V1 `tenantId-{key}`, `{userId}`; V2 `v2.{userId}`, `v2.t.{key}`), where notifications are pushed.
using Microsoft.AspNetCore.SignalR;

namespace CC4All.Server;

public class NotificationHub(ContactCentre centre) : Hub
{
    public override async Task OnConnectedAsync()
    {
        await base.OnConnectedAsync();
        await Clients.Caller.SendAsync("MySocketConnected", Context.ConnectionId);
    }

    public async Task SubscribeToNotificationHub(string room)
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, room);
        centre.JoinedRooms[room] = Context.ConnectionId;
    }

    public async Task UnSubscribeToNotificationHub(string room)
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, room);
        centre.JoinedRooms.TryRemove(room, out _);
    }
}
