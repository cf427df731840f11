/*
 * Reads Settings.xml from the program's folder and, for each of two torrent clients in turn
 * (uTorrent, then BitTorrent), checks whether its process is running. If it is, the code reads
 * that client's username, password and address from the matching XML section, connects with
 * UTorrentClient and removes each torrent judged finished, together with its torrent file and
 * data. The two checks run one after the other and do not depend on each other. If the settings
 * file is missing, Settings.exe from the same folder is started instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using UTorrentAPI;


namespace FTR
{
    class Program
    {
        static void Main(string[] args)
        {
            
            // The path is built from the executable's base directory, not the current working
            // directory, so starting the program from elsewhere still finds the file.
            string settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml");
            if(File.Exists(settingsPath))
            {
                XDocument doc = XDocument.Load(settingsPath);
                
                // Detection only shows that a process with this name is running; it does not tie
                // the process to the address in the settings.
                Process[] uTorrentProcesses = Process.GetProcessesByName("uTorrent");
                if(uTorrentProcesses.Length == 0)
                {
                    Console.WriteLine("Did not detect uTorrent.");
                }
                else
                {
                    Console.WriteLine("uTorrent was detected");
                    Console.WriteLine();
                    var xml = doc.Root;
                    // Thanks to && short-circuiting, a missing utorrent element makes the first
                    // test null and false, so the later unguarded Element("utorrent") calls are
                    // never reached.
                    if(xml.Element("utorrent")?.Element("username") != null && xml.Element("utorrent").Element("password") != null && xml.Element("utorrent").Element("address") != null)
                    {
                        
                        string username;
                        string password;
                        string url;
                        // Casting an XElement to string yields the element's text content.
                        username = (string)xml.Element("utorrent").Element("username");
                        password = (string)xml.Element("utorrent").Element("password");
                        url = (string)xml.Element("utorrent").Element("address");
                        // A value that is not an absolute URI makes this constructor throw, and
                        // nothing here catches it.
                        Uri baseUri = new Uri(url);
                        var client = new UTorrentClient(baseUri, username, password, 1000000L);
                        foreach(var torrent in client.Torrents)
                        {
                            Console.WriteLine(torrent.Name);
                            Console.WriteLine(torrent.Status.ToString());
                            // && binds tighter than ||, so the test is (size known and fully
                            // downloaded) or status text "FinishedorStopped"; size 500 with 500
                            // downloaded is removed, while size 0 fails the first clause.
                            if(torrent.SizeInBytes > 0L && torrent.DownloadedBytes == torrent.SizeInBytes || torrent.Status.ToString( ) == "FinishedorStopped")
                            {
                                client.Torrents.Remove(torrent, TorrentRemovalOptions.TorrentFileAndData);
                            }
                        }
                        // Waits for a key before going on to the BitTorrent check.
                        Console.ReadKey();
                        
                    
                    }
                    else
                    {
                        Console.WriteLine("There seems to be a problem with your uTorrent settings. Reconfigure settings");
                    }
                }
                // Runs whatever happened in the uTorrent block.
                Process[] bitTorrentProcesses = Process.GetProcessesByName("BitTorrent");
                if (bitTorrentProcesses.Length == 0)
                {
                    Console.WriteLine("Did not detect Bittorrent.");
                }
                else
                {
                    Console.WriteLine("Bittorrent was detected");
                    Console.WriteLine();
                    var xml = doc.Root;
                    if (xml.Element("bittorrent")?.Element("username") != null && xml.Element("bittorrent").Element("password") != null && xml.Element("bittorrent").Element("address") != null)
                    {
                        string username;
                        string password;
                        string url;
                        username = (string)xml.Element("bittorrent").Element("username");
                        password = (string)xml.Element("bittorrent").Element("password");
                        url = (string)xml.Element("bittorrent").Element("address");
                        Uri baseUri = new Uri(url);
                        // BitTorrent is reached through the same UTorrentClient type, using its
                        // own settings section.
                        var client = new UTorrentClient(baseUri, username, password, 1000000L);
                        foreach(var torrent in client.Torrents)
                        {
                            Console.Write(torrent.Name);
                            if (torrent.SizeInBytes > 0L && torrent.DownloadedBytes == torrent.SizeInBytes || torrent.Status.ToString() == "FinishedorStopped")
                            {
                                client.Torrents.Remove(torrent, TorrentRemovalOptions.TorrentFileAndData);
                            }
                        }
                        Console.ReadKey();
                        
                        
                        
                    }
                    else
                    {
                        Console.WriteLine("There seems to be a problem with your settings");
                        Console.ReadKey();
                        
                    }
                }
            }
            else
            {
                Console.Write("Settings file not found. Please configure settings.");
                // Starts the settings program without waiting for it to exit.
                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.exe"));
                Console.ReadKey();
                
            }
        }
    }
}
