/*
 * Talks to a remote web service over HTTP GET and caches what it returns about projects, their
 * maps and their units, then downloads exported point data. The usual order is: set WebserviceURL,
 * Username and Password; call RequestAllProjects to fill allProjects, keyed by project ID; call
 * RequestAllMaps and RetrieveAllUnits to fill in each cached project; then call RequestMapFile.
 * RequestMapFile asks for an export, and the returned result id is polled through RequestResultID
 * and RequestFileFromURI until the file is ready. Rows of the file are parsed into Point4D values
 * and appended to retrievedPoints, which getRetrievedPoints exposes. Failures are mostly reported
 * through boolean returns, a per-project failure list or a server error message, with details
 * printed to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using devDept.Geometry;
using System.Threading;

namespace LORRAVIA
{
    /// <summary>
    /// Nothing here is static, so each instance keeps its own settings, project cache and
    /// downloaded points.
    /// </summary>
    public class IDSGeoRadarAPI
    {
        /// <summary>
        /// Used only by RequestMapFile for the from and to query values; the seven f digits print
        /// the full tick precision of a DateTime.
        /// </summary>
        public const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffffffZ";
        /// <summary>
        /// RequestAllProjects sets this false when it starts and true only once it has loaded at
        /// least one project; Authentication never changes it.
        /// </summary>
        public bool Autheticated { get; set; }
        public IReadOnlyList<Project> getAllProjects()
        {
            // Returns the live collection, so projects added and details filled in by later calls
            // show up through it.
            return allProjects;
        }
        public Project getProjectFromID(int projectID)
        {
            Project project = null;

            // ProjectList is keyed by Project.ID, so Contains and the indexer take the project ID,
            // not a list position; an unknown ID returns null.
            if (allProjects.Contains(projectID))
            {
                project = allProjects[projectID];
            }

            return project;
        }
        public List<Point4D> getRetrievedPoints()
        {
            // Returns the live list, so points from later downloads are appended to what the
            // caller already holds.
            return retrievedPoints;
        }

        public string WebserviceURL { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";

        public bool Authentication()
        {
            bool succeeded = false;

            try
            {
                HttpWebRequest httpRequest = WebRequest.Create(WebserviceURL) as HttpWebRequest;
                if (httpRequest != null)
                {
                    httpRequest.Method = "GET";
                    // 10000 ms, i.e. 10 seconds, much shorter than the timeouts used for data
                    // requests.
                    httpRequest.Timeout = 10000;
                    httpRequest.ContentType = "application/json";
                    httpRequest.Headers.Add("Authorization", "Basic " + Username + ":" + Password);
                    httpRequest.Credentials = new NetworkCredential(Username, Password);

                    using (Stream dataStream = httpRequest.GetResponse().GetResponseStream())
                    {
                        using (var reader = new StreamReader(dataStream))
                        {
                            string responseFromServer = reader.ReadToEnd();
                            Console.WriteLine(String.Format("Response: {0}", responseFromServer));
                            // Any readable response counts as success; the body is only printed,
                            // never checked.
                            succeeded = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                succeeded = false;
                Console.WriteLine(e.ToString());
            }

            return succeeded;
        }

        public bool RequestAllProjects()
        {
            // Cleared first, so every early return below leaves the flag false.
            Autheticated = false;
            string uri = WebserviceURL + "/project/list?after=0&content=1";
            string response = "";
            try
            {
                // GetHTTPResponse catches its own exceptions and returns null, so a failed request
                // reaches JObject.Parse as null; Parse then throws ArgumentNullException, which
                // the second catch turns into false.
                response = GetHTTPResponse(uri);
            }
            catch (WebException)
            {
                return false;
            }

            try
            {
                JObject rss = JObject.Parse(response);
                if (rss.HasValues)
                {
                    // Each object in the top-level Projects array becomes a Project with ID, name
                    // and start/end dates; entries that are not objects are skipped.
                    foreach (JToken token in (JArray)rss.SelectToken("Projects"))
                    {
                        JObject project = token as JObject;
                        if (project != null)
                        {
                            Project tempProject = new Project();
                            tempProject.ID = (int)project["id"];
                            tempProject.Name = (string)project["name"];
                            tempProject.Dates = new DateRange();
                            tempProject.Dates.Start = (DateTime)project["startTime"];
                            tempProject.Dates.End = (DateTime)project["endTime"];
                            // allProjects is keyed by ID, so adding an ID that is already present
                            // makes Add throw ArgumentException.
                            allProjects.Add(tempProject);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Retrieval message is null");
                    return false;
                }
            }
            catch (ArgumentNullException)
            {
                Console.WriteLine("empty response from server");
                return false;
            }
            // A response that parses but yields no project objects is still a failure, so
            // Autheticated stays false.
            if (allProjects.Count == 0)
            {
                Console.WriteLine("No available project");
                return false;
            }

            Autheticated = true;

            return true;
        }

        /// <summary>
        /// Fetches the export list of every cached project and moves on after a per-project
        /// failure. Each failed project is appended to failedProjects when that list is non-null.
        /// The result is true only if no project failed.
        /// </summary>
        public bool RequestAllMaps(List<Project> failedProjects)
        {
            bool success = true;

            foreach (Project project in allProjects)
            {
                string uri = WebserviceURL + "/export/list?projectid=" + project.ID.ToString() + "&content=1";
                // A null response means the request threw inside GetHTTPResponse.
                string response = GetHTTPResponse(uri);

                if (response == null)
                {
                    Console.WriteLine("Could not GET maps for project " + project.ID.ToString() + " (" + project.Name + ")");
                    if (failedProjects != null)
                    {
                        failedProjects.Add(project);
                    }
                    success = false;
                    continue;
                }

                JObject rss = null;
                try
                {
                    rss = JObject.Parse(response);
                }
                catch (JsonReaderException ex)
                {
                    rss = null;
                    Console.WriteLine("Failed to parse maps for project " + project.ID.ToString() + "(" + project.Name + ")");
                    Console.WriteLine(ex.ToString());
                }

                if(rss == null)
                {
                    if(failedProjects != null)
                    {
                        failedProjects.Add(project);
                    }
                    success = false;
                    continue;                    
                }
                else if (rss.HasValues)
                {
                    JArray maps = rss.SelectToken("ExportableData") as JArray;
                    if (maps != null)
                    {
                        // MapsInfo is replaced only when ExportableData is an array; otherwise the
                        // project keeps whatever MapsInfo it had before.
                        project.MapsInfo = new MapInfoList();
                        foreach (JToken token in maps)
                        {
                            JObject map = token as JObject;
                            if (map != null)
                            {
                                try
                                {
                                    string id = (string)map.GetValue("id");
                                    string name = (string)map.GetValue("name");
                                    // The number is cast straight to map_type, so a value outside
                                    // -1..2 still becomes an enum value without error.
                                    map_type type = (map_type)(int)map.GetValue("type");

                                    // MapsInfo is keyed by map ID, so a repeated ID makes Add
                                    // throw; the catch skips that entry, as it does any entry
                                    // whose fields fail to convert.
                                    project.MapsInfo.Add(new MapInfo(id, name, type));
                                }
                                catch (Exception)
                                {
                                    //An invalid object. ignore it
                                    continue;
                                }
                            }
                        }

                        // If no entry in the array was usable, the project is counted as failed
                        // but keeps its empty MapsInfo.
                        if(!project.MapsInfo.Any())
                        {
                            Console.WriteLine("Project " + project.ID.ToString() + "(" + project.Name + ") has no maps");
                            if(failedProjects != null)
                            {
                                failedProjects.Add(project);
                            }
                            success = false;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Project " + project.ID.ToString() + "(" + project.Name + ") has no ExportableData");
                        if (failedProjects != null)
                        {
                            failedProjects.Add(project);
                        }
                        success = false;
                    }
                }
                else
                {
                    Console.WriteLine("Received data has no values for project " + project.ID.ToString() + "(" + project.Name + ")");
                    if (failedProjects != null)
                    {
                        failedProjects.Add(project);
                    }
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Asks the server to export one map of a cached project and then downloads the result into
        /// retrievedPoints. Returns false without any request when project_id is not in
        /// allProjects. serverErrorMessage is empty unless the download step sets it.
        /// </summary>
        public bool RequestMapFile(
            int project_id, 
            string map_id, 
            map_type type, 
            DateTime start, 
            DateTime end, 
            out string serverErrorMessage)
        {
            bool success = false;
            serverErrorMessage = "";

            if (allProjects.Contains(project_id))
            {
                Project p = allProjects[project_id];

                //if start or end are outside of the project date range then change them to be within
                if (p.Dates != null)
                {
                    if (start < p.Dates.Start || start > p.Dates.End)
                    {
                        start = p.Dates.Start;
                    }

                    if (end < p.Dates.Start || end > p.Dates.End)
                    {
                        end = p.Dates.End;
                    }

                    // Two in-range dates given in reverse, e.g. start 18 and end 12, are swapped
                    // to 12 and 18 so that from is never after to.
                    if(start > end)
                    {
                        DateTime temp = start;

                        start = end;
                        end = temp;
                    }
                }

                string uri = "";
                // Displacement and velocity maps are selected by date range, and every other type
                // by map_id passed as hazardid; the numeric enum value is sent as type.
                if (type == map_type.displacement || type == map_type.velocity)
                    uri = WebserviceURL + "/export/map/file?projectid=" + project_id.ToString() + "&type=" + ((int)type).ToString() + "&fileformat=2&from=" + start.ToString(DATE_FORMAT) + "&to=" + end.ToString(DATE_FORMAT);
                else
                    uri = WebserviceURL + "/export/map/file?projectid=" + project_id.ToString() + "&type=" + ((int)type).ToString() + "&fileformat=2&hazardid=" + map_id;

                string response = GetHTTPResponse(uri);
                if (response == null)
                {
                    Console.WriteLine("Error in resultId");
                }
                else
                {
                    // The whole response body is taken as the export's result id.
                    success = RequestResultID(response, out serverErrorMessage);
                }

            }

            return success;
        }

        /// <summary>
        /// Works like RequestAllMaps, but reads each project's info record and fills Project.Units;
        /// failures are collected in failedProjects the same way, and the result is true only if
        /// every project succeeded.
        /// </summary>
        public bool RetrieveAllUnits(List<Project> failedProjects)
        {
            bool success = true;

            foreach (Project project in allProjects)
            {
                string uri = WebserviceURL + "/project/info?projectid=" + project.ID.ToString() + "&content=1";
                string response = GetHTTPResponse(uri);

                if(response == null)
                {
                    Console.WriteLine("Could not GET units for project " + project.ID.ToString() + " (" + project.Name + ")");
                    if (failedProjects != null)
                    {
                        failedProjects.Add(project);
                    }
                    success = false;
                    continue;
                }

                JObject rss = null;
                try
                {
                    rss = JObject.Parse(response);
                }
                catch (JsonReaderException ex)
                {
                    rss = null;
                    Console.WriteLine("Failed to parse units for project " + project.ID.ToString() + "(" + project.Name + ")");
                    Console.WriteLine(ex.ToString());
                }

                if (rss == null)
                {
                    if (failedProjects != null)
                    {
                        failedProjects.Add(project);
                    }
                    success = false;
                    continue;
                }
                else if (rss.HasValues)
                {
                    // SelectToken takes a dotted path, here the ibisUnits array inside the
                    // top-level Project object.
                    JArray units = rss.SelectToken("Project.ibisUnits") as JArray;
                    if (units != null)
                    {
                        // Units is replaced only when that array exists; otherwise the previous
                        // dictionary stays.
                        project.Units = new Dictionary<string, int>();

                        foreach (JToken token in units)
                        {
                            JObject unit = token as JObject;
                            if(unit != null)
                            {
                                try
                                {
                                    string name = (string)unit.GetValue("name");
                                    int id = (int)unit.GetValue("id");

                                    // Units maps each name to its id; a repeated name makes
                                    // Dictionary.Add throw, and the catch skips that entry.
                                    project.Units.Add(name, id);
                                }
                                catch(Exception)
                                {
                                    //An invalid object. ignore it
                                    continue;
                                }
                            }
                        }

                        if(!project.Units.Any())
                        {
                            Console.WriteLine("Project " + project.ID.ToString() + "(" + project.Name + ") has no units");
                            if (failedProjects != null)
                            {
                                failedProjects.Add(project);
                            }
                            success = false;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Project " + project.ID.ToString() + "(" + project.Name + ") has no ibisUnits");
                        if (failedProjects != null)
                        {
                            failedProjects.Add(project);
                        }
                        success = false;
                    }
                }
                else
                {
                    Console.WriteLine("Received data has no values for project " + project.ID.ToString() + "(" + project.Name + ")");
                    if (failedProjects != null)
                    {
                        failedProjects.Add(project);
                    }
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the whole body as a string, or null when the request cannot be created or any
        /// exception occurs, including HTTP error statuses, which HttpWebRequest raises as
        /// WebException. Callers therefore test for null instead of catching.
        /// </summary>
        public string GetHTTPResponse(String uri)
        {
            HttpWebRequest httpRequest = WebRequest.Create(uri) as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                httpRequest.Method = "GET";
                // 1000000 ms, about 16.7 minutes, the longest of the three timeouts here.
                httpRequest.Timeout = 1000000;
                httpRequest.ContentType = "application/json";
                httpRequest.Headers.Add("Authorization", "Basic " + Username + ":" + Password);

                try
                {
                    using (HttpWebResponse resp = (HttpWebResponse)httpRequest.GetResponse())
                    {
                        using (Stream dataStream = resp.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(dataStream))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("Attempt unsuccessful: " + uri);
                }
            }
            return null;
        }

        /// <summary>
        /// resultId is the body returned by the export request in RequestMapFile, appended
        /// unchanged to the result URL.
        /// </summary>
        public bool RequestResultID(String resultId, out string serverErrorMessage)
        {
            String uri = WebserviceURL + "/export/result?id=" + resultId;
            return RequestFileFromURI(uri, out serverErrorMessage);
        }

        /// <summary>
        /// Polls uri until the exported file is ready and then parses it into retrievedPoints. Only
        /// a 202 reply leads to another attempt. Any other outcome ends the loop after one attempt,
        /// with serverErrorMessage set for errors the server or the network reported.
        /// </summary>
        public bool RequestFileFromURI(String uri, out string serverErrorMessage)
        {
            serverErrorMessage = null;

            bool succeeded;
            int numberOfRetries = 0;
            bool retry;
            do
            {
                succeeded = false;
                retry = false;

                HttpWebRequest httpRequest = WebRequest.Create(uri) as HttpWebRequest;
                if (httpRequest != null)
                {
                    httpRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    httpRequest.Method = "GET";
                    // 100000 ms, i.e. 100 seconds per attempt.
                    httpRequest.Timeout = 100000;
                    httpRequest.ContentType = "application/json";
                    httpRequest.Headers.Add("Authorization", "Basic " + Username + ":" + Password);

                    try
                    {
                        using (HttpWebResponse resp = (HttpWebResponse)httpRequest.GetResponse())
                        {
                            using (Stream dataStream = resp.GetResponseStream())
                            {
                                using (StreamReader reader = new StreamReader(dataStream))
                                {
                                    // Only a 200 reply reads the data; succeeded then depends on
                                    // every row parsing.
                                    if (resp.StatusCode == HttpStatusCode.OK)
                                    {
                                        succeeded = ReadFileFromStream(reader);
                                    }
                                    else if (resp.StatusCode == HttpStatusCode.Accepted)
                                    {
                                        // A 202 Accepted reply means the export is still being
                                        // prepared, so the loop waits one second and asks again.
                                        retry = true;
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                    else if (resp.StatusCode == HttpStatusCode.InternalServerError)
                                    {
                                        serverErrorMessage = "Export failed: " + resp.StatusDescription;
                                    }
                                    else
                                    {
                                        serverErrorMessage = "Unexpected response from server: " + resp.StatusDescription;
                                    }
                                }
                            }
                        }
                    }
                    catch (WebException ex)
                    {
                        // HttpWebRequest raises HTTP error statuses as WebException, so its
                        // message becomes the error text; retry is still false, so the loop stops.
                        succeeded = false;
                        serverErrorMessage = ex.Message;
                    }
                    catch (ProtocolViolationException)
                    {
                        succeeded = false;
                    }
                    catch (ObjectDisposedException)
                    {
                        succeeded = false;
                    }
                    catch (InvalidOperationException)
                    {
                        succeeded = false;
                    }
                    catch (NotSupportedException)
                    {
                        succeeded = false;
                    }
                    catch (ArgumentNullException)
                    {
                        succeeded = false;
                    }
                    catch (ArgumentException)
                    {
                        succeeded = false;
                    }
                    // Counts every attempt, whatever its status, as long as a request object was
                    // created.
                    ++numberOfRetries;
                }
            } while (!succeeded && retry && numberOfRetries < 10);

            // When all attempts are used up and nothing set a message, the failure is reported as
            // a timeout.
            if(!succeeded && numberOfRetries >= 10 && String.IsNullOrEmpty(serverErrorMessage))
            {
                serverErrorMessage = "The server took too long to export the data";
            }
            return succeeded;
        }

        /// <summary>
        /// Parses the export body into retrievedPoints and returns false on the first malformed row
        /// or on a read error. A body with only the header line yields true with no points.
        /// </summary>
        private bool ReadFileFromStream(StreamReader reader)
        {
            bool succeeded = true;

            try
            {
                // The first line is discarded as a header.
                reader.ReadLine();
                do
                {
                    String line = reader.ReadLine();
                    if (line != null)
                    {
                        String[] values = line.Split(new Char[] { ';' });
                        bool formatError = false;
                        if (values.Length == 5)
                        {
                            try
                            {
                                Point4D retPoint = new Point4D
                                {
                                    X = Convert.ToDouble(values[1]),
                                    Y = Convert.ToDouble(values[2]),
                                    Z = Convert.ToDouble(values[3]),
                                    W = Convert.ToDouble(values[4])
                                };
                                retrievedPoints.Add(retPoint);
                                // formatError is set true once the row has parsed, so a false
                                // value below marks a bad row, including one with the wrong field
                                // count.
                                formatError = true;
                            }
                            catch (FormatException)
                            {
                                formatError = false;
                            }
                            catch (OverflowException)
                            {
                                formatError = false;
                            }
                        }
                        // A bad row stops reading, but points added from earlier rows stay in
                        // retrievedPoints.
                        if (!formatError)
                        {
                            Console.WriteLine("File Format Error");
                            succeeded = false;
                            break;
                        }
                    }
                } while (!reader.EndOfStream);
            }
            catch(OutOfMemoryException)
            {
                succeeded = false;
            }
            catch(IOException)
            {
                succeeded = false;
            }

            return succeeded;
        }

        /// <summary>
        /// RequestAllProjects fills this cache, RequestAllMaps and RetrieveAllUnits enrich its
        /// entries in place, and RequestMapFile and getProjectFromID look projects up in it.
        /// </summary>
        private ProjectList allProjects = new ProjectList();

        /// <summary>
        /// Shared across downloads: ReadFileFromStream only appends to this list, so points from
        /// successive exports accumulate.
        /// </summary>
        private List<Point4D> retrievedPoints = new List<Point4D>();


        public class MapInfo
        {
            public String ID { get; set; }
            public String Name { get; set; }
            public map_type Type { get; set; }

            public MapInfo(String id, String name, map_type type)
            {
                ID = id;
                Name = name;
                Type = type;
            }
        }

        /// <summary>
        /// Keyed by MapInfo.ID, so IDs must be unique within a project.
        /// </summary>
        public class MapInfoList : KeyedCollection<String, MapInfo>
        {
            protected override string GetKeyForItem(MapInfo item)
            {
                return item.ID;
            }
        }

        public class DateRange
        {
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
        }

        /// <summary>
        /// Units and MapsInfo stay null until RetrieveAllUnits and RequestAllMaps have filled them
        /// for this project.
        /// </summary>
        public class Project
        {
            public int ID { get; set; }
            public string Name { get; set; }

            public DateRange Dates { get; set; }

            public Dictionary<string, int> Units { get; set; }

            public MapInfoList MapsInfo { get; set; }
        }

        /// <summary>
        /// The numeric value is what RequestMapFile sends as the type query parameter and what
        /// RequestAllMaps casts from the server's type field.
        /// </summary>
        public enum map_type
        {
            [DescriptionWithFileLabel("Project", "Project")] project = -1,
            [DescriptionWithFileLabel("Displacement", "Displacement")] displacement = 0,
            [DescriptionWithFileLabel("Velocity", "Velocity")] velocity = 1,
            [DescriptionWithFileLabel("Hazard", "Hazard")] hazard = 2
        }

        /// <summary>
        /// Keyed by Project.ID, so the indexer and Contains take IDs, and adding a second project
        /// with the same ID throws.
        /// </summary>
        public class ProjectList : KeyedCollection<int, Project>
        {
            protected override int GetKeyForItem(Project item)
            {
                return item.ID;
            }
        }
    }
}
