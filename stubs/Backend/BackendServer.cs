// Stand-in for the app's web backend. It answers POST api/mivanix/<name>.php with the form fields
// that Control.DatabaseConnection sends, and replies what each caller in the app parses: "0",
// error texts, tab/pipe records, counts and {"ok":..,"payload":..} JSON. Data is kept in memory
// (BackendData); the seed file gives what the app has no screen to create. Bound to 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace Backend
{
    public class BackendServer : IDisposable
    {
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly JsonSerializerOptions ReplyOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private static readonly JsonSerializerOptions SeedOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<Form, string>> _endpoints;
        /// <summary>The last id given, per kind of record; ids are never reused.</summary>
        private readonly Dictionary<string, int> _lastIds = new Dictionary<string, int>();
        private Task _loop;

        /// <param name="port">0 picks a free port.</param>
        /// <param name="seedPath">null reads seed.json next to the executable, if it is there.</param>
        public BackendServer(int port = 0, string seedPath = null)
        {
            Port = port != 0 ? port : FreePort();
            BaseUrl = "http://127.0.0.1:" + Port + "/api/";
            Data = LoadSeed(seedPath);
            _listener.Prefixes.Add(BaseUrl);
            _endpoints = new Dictionary<string, Func<Form, string>>
            {
                ["authenticate_clinician"] = AuthenticateClinician,
                ["does_clinician_exist"] = DoesClinicianExist,
                ["create_clinician"] = CreateClinician,
                ["create_patient"] = CreatePatient,
                ["update_patient"] = UpdatePatient,
                ["delete_patient"] = DeletePatient,
                ["list_patients"] = ListPatients,
                ["get_institution_information"] = GetInstitutionInformation,
                ["list_patient_programs"] = ListPatientPrograms,
                ["update_patient_program"] = UpdatePatientProgram,
                ["delete_patient_program"] = DeletePatientProgram,
                ["create_patient_program"] = CreatePatientProgram,
                ["create_therapy_session"] = CreateTherapySession,
                ["get_number_of_therapy_sessions"] = f => TherapySessionsOf(f["patient_id"]).Count().ToString(),
                ["get_last_therapy_session_for_rom"] = GetLastTherapySessionForRom,
                ["list_therapy_sessions"] = ListTherapySessions,
                ["get_number_of_assessment_sessions"] = f => AssessmentSessionsOf(f["patient_id"]).Count().ToString(),
                ["list_assessment_sessions"] = ListAssessmentSessions,
                ["get_complete_assessment_session"] = GetCompleteAssessmentSession,
                ["create_assessment_session"] = CreateAssessmentSession,
                ["get_device_license"] = f => Error("No valid licence for this device"),
                ["get_latest_app_version"] = GetLatestAppVersion,
                ["update_device_version"] = UpdateDeviceVersion,
                ["update_device_service_flag"] = UpdateDeviceServiceFlag,
                ["create_bug_report"] = CreateBugReport
            };
        }

        public int Port { get; }

        /// <summary>For DatabaseConnection's baseUrl, e.g. "http://127.0.0.1:5000/api/".</summary>
        public string BaseUrl { get; }

        /// <summary>Everything stored. Requests are handled under lock (Data).</summary>
        public BackendData Data { get; }

        public void Start()
        {
            _listener.Start();
            _loop = Task.Run(Listen);
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static BackendData LoadSeed(string seedPath)
        {
            string path = seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            if (seedPath == null && !File.Exists(path))
            {
                return new BackendData();
            }
            return JsonSerializer.Deserialize<BackendData>(File.ReadAllText(path), SeedOptions) ?? new BackendData();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            string reply;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                const string prefix = "/api/mivanix/";
                string name = path.StartsWith(prefix) && path.EndsWith(".php") ? path.Substring(prefix.Length, path.Length - prefix.Length - 4) : null;
                if (context.Request.HttpMethod != "POST")
                {
                    status = 405;
                    reply = "Only POST is served";
                }
                else if (name == null || !_endpoints.TryGetValue(name, out Func<Form, string> endpoint))
                {
                    status = 404;
                    reply = "Unknown endpoint " + path;
                }
                else
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    lock (Data)
                    {
                        reply = endpoint(new Form(body));
                    }
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = "Server error: " + e.Message;
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // The client has gone.
            }
        }

        #region Replies

        private static string Ok(object payload)
        {
            return JsonSerializer.Serialize(new { ok = true, payload }, ReplyOptions);
        }

        private static string Error(string error)
        {
            return JsonSerializer.Serialize(new { ok = false, error }, ReplyOptions);
        }

        private string NextId(string kind, IEnumerable<string> existing)
        {
            if (!_lastIds.TryGetValue(kind, out int last))
            {
                last = existing.Select(id => int.TryParse(id, out int n) ? n : 0).DefaultIfEmpty(0).Max();
            }
            _lastIds[kind] = ++last;
            return last.ToString();
        }

        private static DateTime ParseDateTime(string text)
        {
            return DateTime.TryParseExact(text, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value) ? value : DateTime.MinValue;
        }

        private StoredInstitution FindInstitution(string id) => Data.Institutions.Find(i => i.Id == id);

        private StoredPatient FindPatient(string id) => Data.Patients.Find(p => p.Id == id);

        /// <summary>Oldest first; sessions with the same time keep the order they arrived in.</summary>
        private IEnumerable<StoredTherapySession> TherapySessionsOf(string patientId)
        {
            return Data.TherapySessions.Where(s => s.PatientId == patientId).OrderBy(s => ParseDateTime(s.DateTime));
        }

        private IEnumerable<StoredAssessmentSession> AssessmentSessionsOf(string patientId)
        {
            return Data.AssessmentSessions.Where(s => s.PatientId == patientId).OrderBy(s => ParseDateTime(s.DateTime));
        }

        #endregion

        #region Clinicians

        private string AuthenticateClinician(Form f)
        {
            if (f["username"] == "" || f["password"] == "")
            {
                return Error("Username and password are required");
            }
            StoredClinician clinician = Data.Clinicians.Find(c => c.Username == f["username"] && c.Password == f["password"]);
            if (clinician == null)
            {
                return Error("Invalid username or password");
            }
            return Ok(new
            {
                id = clinician.Id,
                username = clinician.Username,
                name = clinician.Name,
                surname = clinician.Surname,
                institution_id = clinician.InstitutionId,
                institution_name = FindInstitution(clinician.InstitutionId)?.Name ?? clinician.Institution
            });
        }

        private string DoesClinicianExist(Form f)
        {
            bool exists = Data.Clinicians.Exists(c => c.Username == f["username"] && c.InstitutionId == f["institution_id"]);
            return exists ? "0" : "No clinicians found!";
        }

        private string CreateClinician(Form f)
        {
            if (f["username"] == "" || f["password"] == "" || f["institution_id"] == "")
            {
                return "Username, password, and institution ID are required";
            }
            if (Data.Clinicians.Exists(c => c.Username == f["username"]))
            {
                return "User already exists!";
            }
            if (FindInstitution(f["institution_id"]) == null)
            {
                return "Institution not found!";
            }
            Data.Clinicians.Add(new StoredClinician
            {
                Id = NextId("clinician", Data.Clinicians.Select(c => c.Id)),
                Name = f["name"],
                Surname = f["surname"],
                Title = f["title"],
                Institution = f["institution"],
                InstitutionId = f["institution_id"],
                Username = f["username"],
                Password = f["password"]
            });
            return "0";
        }

        #endregion

        #region Patients and institution

        private string CreatePatient(Form f)
        {
            if (f["name"] == "" || f["surname"] == "")
            {
                return "Name and surname are required";
            }
            if (FindInstitution(f["institution_id"]) == null)
            {
                return "Institution not found!";
            }
            StoredPatient patient = new StoredPatient
            {
                Id = NextId("patient", Data.Patients.Select(p => p.Id)),
                InstitutionId = f["institution_id"]
            };
            SetPatientFields(patient, f);
            Data.Patients.Add(patient);
            return "0";
        }

        private string UpdatePatient(Form f)
        {
            StoredPatient patient = FindPatient(f["id"]);
            if (patient == null)
            {
                return "Patient not found!";
            }
            SetPatientFields(patient, f);
            return "0";
        }

        private static void SetPatientFields(StoredPatient patient, Form f)
        {
            patient.Name = f["name"];
            patient.Surname = f["surname"];
            patient.Date = f["date"];
            patient.Gender = f["gender"];
            patient.Height = f["height"];
            patient.Injury = f["injury"];
            patient.Notes = f["notes"];
        }

        /// <summary>Also removes the patient's programmes; the played sessions stay on record.</summary>
        private string DeletePatient(Form f)
        {
            StoredPatient patient = FindPatient(f["id"]);
            if (patient == null)
            {
                return "Patient not found!";
            }
            Data.Patients.Remove(patient);
            Data.Programs.RemoveAll(p => p.PatientId == patient.Id);
            return "0";
        }

        /// <summary>The patients of the institution. The device profile filter is accepted; patients carry no profile.</summary>
        private string ListPatients(Form f)
        {
            return Ok(Data.Patients.Where(p => p.InstitutionId == f["institution_id"]).Select(p => new
            {
                id = p.Id,
                name = p.Name,
                surname = p.Surname,
                date = p.Date,
                gender = p.Gender,
                height = p.Height,
                injury = p.Injury,
                notes = p.Notes
            }));
        }

        private string GetInstitutionInformation(Form f)
        {
            StoredInstitution institution = FindInstitution(f["institution_id"]);
            if (institution == null)
            {
                return Error("Institution not found!");
            }
            return Ok(new { id = institution.Id, name = institution.Name, address = institution.Address, country = institution.Country });
        }

        #endregion

        #region Programmes

        private string ListPatientPrograms(Form f)
        {
            return string.Join("\t", Data.Programs.Where(p => p.PatientId == f["patient_id"]).Select(ProgramRecord));
        }

        /// <summary>id|name|scenarios|difficulties|times|secondSettings|mivanixMode|random|pause</summary>
        private static string ProgramRecord(StoredProgram p)
        {
            return string.Join("|", p.Id, p.Name, p.Scenarios, p.Difficulties, p.Times, p.SecondSettings, p.MivanixMode, p.Random, p.Pause);
        }

        private string CreatePatientProgram(Form f)
        {
            if (FindPatient(f["patient_id"]) == null)
            {
                return "Patient not found!";
            }
            StoredProgram program = new StoredProgram
            {
                Id = NextId("program", Data.Programs.Select(p => p.Id)),
                PatientId = f["patient_id"]
            };
            SetProgramFields(program, f);
            Data.Programs.Add(program);
            return program.Id;
        }

        private string UpdatePatientProgram(Form f)
        {
            StoredProgram program = Data.Programs.Find(p => p.Id == f["id"]);
            if (program == null)
            {
                return "Program not found!";
            }
            string before = ProgramRecord(program);
            SetProgramFields(program, f);
            bool changed = ProgramRecord(program) != before;
            return changed ? "0" : "no changes made";
        }

        private static void SetProgramFields(StoredProgram program, Form f)
        {
            program.Name = f["name"];
            program.Scenarios = f["scenarios"];
            program.Difficulties = f["difficulties"];
            program.Times = f["times"];
            program.SecondSettings = f["second_settings"];
            program.MivanixMode = f["mivanix_mode"];
            program.Random = f["random"] == "1" ? "1" : "0";
            program.Pause = f["pause"] == "1" ? "1" : "0";
        }

        private string DeletePatientProgram(Form f)
        {
            return Data.Programs.RemoveAll(p => p.Id == f["id"]) > 0 ? "0" : "Program not found!";
        }

        #endregion

        #region Therapy sessions

        private string CreateTherapySession(Form f)
        {
            if (FindPatient(f["patient_id"]) == null)
            {
                return "Patient not found!";
            }
            Data.TherapySessions.Add(new StoredTherapySession
            {
                Id = NextId("therapy_session", Data.TherapySessions.Select(s => s.Id)),
                PatientId = f["patient_id"],
                InstitutionId = f["institution_id"],
                ClinicianId = f["clinician_id"],
                DateTime = f["date_time"],
                ScenarioId = f["scenario_id"],
                Difficulty = f["difficulty"],
                SecondSetting = f["second_setting"],
                TimeSet = f["time_set"],
                TimePlayed = f["time_played"],
                MivanixMode = f["mivanix_mode"],
                Score = f["score"],
                RomX = f["rom_x"],
                RomY = f["rom_y"]
            });
            return "0";
        }

        /// <summary>difficulty|secondSetting|timeSet|mivanixMode|romX|romY of the latest match, or "".</summary>
        private string GetLastTherapySessionForRom(Form f)
        {
            StoredTherapySession last = TherapySessionsOf(f["patient_id"])
                .LastOrDefault(s => s.ScenarioId == f["scenario_id"] && s.MivanixMode == f["mivanix_mode"]);
            if (last == null)
            {
                return "";
            }
            return string.Join("|", last.Difficulty, last.SecondSetting, last.TimeSet, last.MivanixMode, last.RomX, last.RomY);
        }

        private string ListTherapySessions(Form f)
        {
            return Ok(string.Join("\t", TherapySessionsOf(f["patient_id"]).Select(s => string.Join("|",
                s.Id, s.PatientId, s.InstitutionId, s.ClinicianId, s.ScenarioId, s.DateTime, s.Difficulty,
                s.SecondSetting, s.TimeSet, s.TimePlayed, s.MivanixMode, s.Score, s.RomX, s.RomY))));
        }

        #endregion

        #region Assessment sessions

        private string CreateAssessmentSession(Form f)
        {
            if (FindPatient(f["patient_id"]) == null)
            {
                return "Patient not found!";
            }
            Data.AssessmentSessions.Add(new StoredAssessmentSession
            {
                Id = NextId("assessment_session", Data.AssessmentSessions.Select(s => s.Id)),
                PatientId = f["patient_id"],
                InstitutionId = f["institution_id"],
                ClinicianId = f["clinician_id"],
                AssessmentType = f["assessment_type"],
                DateTime = f["date_time"],
                ResultJson = f["result_json"],
                RawJson = f["raw_json"]
            });
            return "0";
        }

        private string ListAssessmentSessions(Form f)
        {
            return Ok(string.Join("\t", AssessmentSessionsOf(f["patient_id"]).Select(s => string.Join("|",
                s.Id, s.PatientId, s.InstitutionId, s.ClinicianId, s.AssessmentType, s.DateTime, s.ResultJson))));
        }

        private string GetCompleteAssessmentSession(Form f)
        {
            StoredAssessmentSession session = Data.AssessmentSessions.Find(s => s.Id == f["id"]);
            if (session == null)
            {
                return Error("Assessment session not found!");
            }
            return JsonSerializer.Serialize(new { ok = true, payload = session.ResultJson, rawPayload = session.RawJson }, ReplyOptions);
        }

        #endregion

        #region Device

        private string GetLatestAppVersion(Form f)
        {
            if (string.IsNullOrEmpty(Data.LatestAppVersion))
            {
                return Error("No app version on record");
            }
            return Ok(new { version = Data.LatestAppVersion, download_link = Data.DownloadLink });
        }

        private string UpdateDeviceVersion(Form f)
        {
            Data.DeviceVersions[f["unique_device_id"]] = f["version"];
            return "0";
        }

        private string UpdateDeviceServiceFlag(Form f)
        {
            Data.ServiceFlags[f["unique_device_id"]] = f["service_requested"] == "1";
            return "0";
        }

        private string CreateBugReport(Form f)
        {
            Data.BugReports.Add(new StoredBugReport
            {
                Id = NextId("bug_report", Data.BugReports.Select(b => b.Id)),
                UniqueDeviceId = f["unique_device_id"],
                Description = f["description"],
                DateTime = DateTime.Now.ToString(DateTimeFormat, CultureInfo.InvariantCulture)
            });
            return "0";
        }

        #endregion

        /// <summary>The fields of an application/x-www-form-urlencoded body; a missing field reads as "".</summary>
        private sealed class Form
        {
            private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

            public Form(string body)
            {
                foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = pair.IndexOf('=');
                    string name = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                    _fields[name] = equals < 0 ? "" : WebUtility.UrlDecode(pair.Substring(equals + 1));
                }
            }

            public string this[string name] => _fields.TryGetValue(name, out string value) ? value : "";
        }
    }
}
