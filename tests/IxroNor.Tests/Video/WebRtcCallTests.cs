using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Xunit;

namespace IxroNor.Tests.Video;

public class WebRtcCallTests
{
    private const string LaneOffer =
        "v=0\r\no=- 1 2 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\nm=video 9 UDP/TLS/RTP/SAVPF 96\r\nc=IN IP4 0.0.0.0\r\n" +
        "a=mid:0\r\na=sendonly\r\na=rtpmap:96 H264/90000\r\na=ssrc:4242 cname:lane\r\n";

    private static WebRtcVideoStreamSetting LaneSetting() => new()
    {
        LotId = 7,
        LaneId = 3,
        CallId = "session-1",
        VideoStreamDirection = VideoStreamDirection.OneWay,
        ServerConfig = new WebRtcServerConfig
        {
            Enabled = true,
            StunServer = new IceServerSettings { Url = "127.0.0.1" },
            TurnServer = new IceServerSettings { Url = "127.0.0.1", Username = "agent", Credential = "secret" },
            FirstExternalStunServer = "127.0.0.1:3478",
            SecondExternalStunServer = "127.0.0.1:3479"
        }
    };

    private static WebRtcWindowViewModel CreateViewModel(ServiceProvider provider, WebRtcVideoStreamSetting setting)
    {
        // As WebRtcVideoControl.StartCameraAsync joins them.
        var aggregator = provider.GetRequiredService<IEventAggregator>();
        var manager = provider.GetRequiredService<IWebRtcManagerFactory>()
            .CreateWebRtcManager(aggregator, provider.GetRequiredService<ILogger<WebRtcManager>>());
        return new WebRtcWindowViewModel(setting.ToSessionSettings(),
            provider.GetRequiredService<ILogger<WebRtcWindowViewModel>>(),
            provider.GetRequiredService<IWpfNotificationsService>(), aggregator, manager);
    }

    [Fact]
    public async Task Lane_call_is_registered_accepted_answered_ended_and_unregistered_in_order()
    {
        using var provider = VideoTestServices.Build();
        var aggregator = provider.GetRequiredService<IEventAggregator>();
        var requests = new List<string>();
        var answerSdp = "";
        aggregator.GetEvent<RequestRegisterWebRtcParticipantEvent>().Subscribe(p => requests.Add($"register {p.ParticipantId}"));
        aggregator.GetEvent<RequestAcceptCallEvent>().Subscribe(p => requests.Add($"accept {p.CallId}"));
        aggregator.GetEvent<RequestSendAnswerEvent>().Subscribe(p =>
        {
            requests.Add($"answer {p.CallId}");
            answerSdp = p.Sdp;
        });
        aggregator.GetEvent<RequestEndCallEvent>().Subscribe(p => requests.Add($"end {p.CallId}"));
        aggregator.GetEvent<RequestUnregisterParticipantEvent>().Subscribe(() => requests.Add("unregister"));
        var viewModel = CreateViewModel(provider, LaneSetting());

        await viewModel.InitializeAsync();
        aggregator.GetEvent<IncomingCallEvent>().Publish(new IncomingCallPayload { CallId = "rtc-9", CallerId = "lane-3" });
        await WaitUntil(() => requests.Contains("accept rtc-9"));
        aggregator.GetEvent<ReceiveOfferEvent>().Publish(new WebRtcSdpPayload { CallId = "rtc-9", SenderId = "lane-3", Sdp = LaneOffer });
        await WaitUntil(() => requests.Contains("answer rtc-9"));
        Assert.Equal(CallState.Connecting, viewModel.CurrentState);
        await viewModel.DisposeAsync();

        Assert.Equal(new[] { "register session-1", "accept rtc-9", "answer rtc-9", "end rtc-9", "unregister" }, requests);
        Assert.Contains("m=video", answerSdp);
        Assert.Contains("b=AS:4000", answerSdp);
        Assert.Contains("a=recvonly", answerSdp);
        Assert.Equal(CallState.Ended, viewModel.CurrentState);
    }

    [Fact]
    public async Task Call_that_cannot_be_prepared_is_rejected_and_the_agent_told()
    {
        using var provider = VideoTestServices.Build();
        var aggregator = provider.GetRequiredService<IEventAggregator>();
        var requests = new List<string>();
        aggregator.GetEvent<RequestAcceptCallEvent>().Subscribe(p => requests.Add($"accept {p.CallId}"));
        aggregator.GetEvent<RequestRejectCallEvent>().Subscribe(p => requests.Add($"reject {p.CallId}"));
        var setting = LaneSetting();
        setting.ServerConfig.StunServer = null!;
        var viewModel = CreateViewModel(provider, setting);

        await viewModel.InitializeAsync();
        aggregator.GetEvent<IncomingCallEvent>().Publish(new IncomingCallPayload { CallId = "rtc-9" });
        await WaitUntil(() => requests.Count > 0);

        Assert.Equal(new[] { "reject rtc-9" }, requests);
        Assert.Equal(CallState.Failed, viewModel.CurrentState);
        Assert.NotEmpty(((NotificationsFake)provider.GetRequiredService<IWpfNotificationsService>()).Errors);
        await viewModel.DisposeAsync();
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        Assert.True(condition());
    }
}
