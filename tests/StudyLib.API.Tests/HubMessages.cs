/*
 * Records messages pushed by the group hub as text lines, so tests can wait for one by prefix and
 * substring. The constructor builds a long-polling connection through the in-memory server's
 * handler and registers four hub methods; callers start Connection themselves.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;

namespace StudyLib.API.Tests
{
    public class HubMessages
    {
        /// <summary>
        /// Hub callbacks and Received use it from different threads, so every access locks it.
        /// </summary>
        private readonly List<string> _received = new List<string>();

        public HubConnection Connection { get; }

        public HubMessages(ApiFactory factory)
        {
            Connection = new HubConnectionBuilder()
                .WithUrl(new Uri(factory.Server.BaseAddress, "hubs/group"), o =>
                {
                    o.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                    // Long polling needs only plain HTTP requests, which the handler from
                    // CreateHandler can serve without a network socket.
                    o.Transports = HttpTransportType.LongPolling;
                })
                .Build();
            foreach (var method in new[] { "NotifyGroup", "NotifyAdmin" })
            {
                // Two-string notifications become lines such as "NotifyAdmin DeniedRequest 5".
                Connection.On<string, string>(method, (type, id) => Add($"{method} {type} {id}"));
            }
            foreach (var method in new[] { "SentGroups", "SentPendingRequests" })
            {
                // List payloads are kept as their raw JSON text after the method name.
                Connection.On<JsonElement>(method, list => Add($"{method} {list}"));
            }
        }

        private void Add(string message)
        {
            lock (_received)
            {
                _received.Add(message);
            }
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart, giving up after about five seconds. A match is
        /// removed, so each message satisfies one check only; the default empty part matches any
        /// text.
        /// </summary>
        public async Task<bool> Received(string start, string part = "")
        {
            for (var i = 0; i < 100; i++)
            {
                lock (_received)
                {
                    var index = _received.FindIndex(m => m.StartsWith(start) && m.Contains(part));
                    if (index >= 0)
                    {
                        _received.RemoveAt(index);
                        return true;
                    }
                }
                await Task.Delay(50);
            }
            return false;
        }
    }
}
