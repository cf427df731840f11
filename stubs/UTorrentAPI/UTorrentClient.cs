// Replaces the UTorrentAPI library, which no registry serves: the members FTR calls, over the client's WebUI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace UTorrentAPI
{
    public enum Status { Error, Checking, Paused, Started, Queued, FinishedorStopped }

    public enum TorrentRemovalOptions { TorrentFileAndData }

    public class Torrent
    {
        public string Hash, Name;
        public Status Status;
        public long SizeInBytes, DownloadedBytes;
    }

    public class UTorrentClient : IEnumerable<Torrent>
    {
        static readonly int[] StatusBits = { 16, 2, 32, 1, 64 };
        readonly HttpClient http = new HttpClient();
        readonly Uri address;
        string token;

        public UTorrentClient(Uri address, string username, string password, long maxResponseSize)
        {
            this.address = address;
            http.MaxResponseContentBufferSize = maxResponseSize;
            http.DefaultRequestHeaders.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        }

        public UTorrentClient Torrents => this;

        // The first request fetches the token; HttpClient keeps the cookie that comes with it.
        string Get(string query)
        {
            if (token == null)
            {
                token = Regex.Match(http.GetStringAsync(new Uri(address, "token.html")).Result, "<div id='token'[^>]*>([^<]*)<").Groups[1].Value;
            }
            return http.GetStringAsync(address + "?token=" + token + "&" + query).Result;
        }

        // Each enumeration asks for the list once, so a removal does not disturb a running loop.
        public IEnumerator<Torrent> GetEnumerator()
        {
            var list = (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(Get("list=1"));
            foreach (object[] row in (object[])list["torrents"])
            {
                int bits = Convert.ToInt32(row[1]);
                int status = Array.FindIndex(StatusBits, bit => (bits & bit) != 0);
                yield return new Torrent
                {
                    Hash = (string)row[0],
                    Status = status < 0 ? Status.FinishedorStopped : (Status)status,
                    Name = (string)row[2],
                    SizeInBytes = Convert.ToInt64(row[3]),
                    DownloadedBytes = Convert.ToInt64(row[5])
                };
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Remove(Torrent torrent, TorrentRemovalOptions options)
        {
            Get("action=removedata&hash=" + torrent.Hash);
        }
    }
}
