/*
 * Asks the system service for its status with a 2-second deadline and passes the reported client
 * version to App. Any RPC failure is turned into null.
 */
using System;
using System.Threading.Tasks;
using Grpc.Core;
using FenmeNex.Contracts.System;
using SystemClient = FenmeNex.Contracts.System.SystemService.SystemServiceClient;

namespace FenmeNex.Client.Services;

public sealed class ServerStatusProbe
{
    private readonly SystemClient _client;

    public ServerStatusProbe(SystemClient client)
    {
        _client = client;
    }

    public async Task<SystemStatusResponse?> GetStatusAsync()
    {
        try
        {
            var status = await _client.GetStatusAsync(new SystemStatusRequest(),
                deadline: DateTime.UtcNow.AddSeconds(2));
            App.AnnounceClientRelease(status.ClientVersion);
            return status;
        }
        catch (RpcException)
        {
            return null;
        }
    }

    public async Task<bool> IsAvailableAsync()
    {
        // An unreachable server and a server that is not ready both give false.
        return (await GetStatusAsync())?.Ready == true;
    }
}
