/*
 * Parses the JSON envelope of a complete assessment session. Each method reads the boolean "ok"
 * field and, when it is true, deserializes the "payload" string into a typed payload; the
 * stabilometry and limits-of-stability methods also deserialize "rawPayload". The results are
 * passed to onSuccess. When "ok" is false the callback is not run, and a JsonException is logged
 * and swallowed, so callers get no notice on either path.
 */
using Assessments;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Main.Reporting
{
    public static class AssessmentReportApiHandler
    {
        public static void HandleStabilometry(string webResult, System.Action<StabilometryPayload, StabilometryRawDataPayload> onSuccess)
        {
            try
            {
                Debug.Log("Parsing Stabilometry assessment data.");
                JObject webResultObj = JObject.Parse(webResult);
                // "payload" and "rawPayload" hold JSON text inside the envelope, so each is parsed
                // a second time into its own type.
                if ((bool)webResultObj["ok"])
                {
                    StabilometryPayload stabilometryPayload = JsonConvert.DeserializeObject<StabilometryPayload>((string)webResultObj["payload"]);
                    StabilometryRawDataPayload stabilometryRawDataPayload = JsonConvert.DeserializeObject<StabilometryRawDataPayload>((string)webResultObj["rawPayload"]);
                    // onSuccess may be null. The null-conditional call then just discards the
                    // parsed data.
                    onSuccess?.Invoke(stabilometryPayload, stabilometryRawDataPayload);
                }
            }
            catch (JsonException err)
            {
                Debug.LogError(err);
            }
        }

        public static void HandleLimitsOfStability(string webResult, System.Action<LoSPayload, LoSRawDataPayload> onSuccess)
        {
            try
            {
                Debug.Log("Parsing LoS assessment data.");
                JObject webResultObj = JObject.Parse(webResult);
                if ((bool)webResultObj["ok"])
                {
                    LoSPayload losPayload = JsonConvert.DeserializeObject<LoSPayload>((string)webResultObj["payload"]);
                    LoSRawDataPayload losRawDataPayload = JsonConvert.DeserializeObject<LoSRawDataPayload>((string)webResultObj["rawPayload"]);
                    onSuccess?.Invoke(losPayload, losRawDataPayload);
                }
            }
            catch (JsonException err)
            {
                Debug.LogError(err);
            }
        }

        public static void HandleGeneralAssessment(string webResult, System.Action<NormalAssessmentPayload> onSuccess)
        {
            try
            {
                Debug.Log("Parsing general assessment data.");
                JObject webResultObj = JObject.Parse(webResult);
                if ((bool)webResultObj["ok"])
                {
                    // Only "payload" is read for the generic assessment types; any "rawPayload" is
                    // ignored.
                    NormalAssessmentPayload payload = JsonConvert.DeserializeObject<NormalAssessmentPayload>((string)webResultObj["payload"]);
                    onSuccess?.Invoke(payload);
                }
            }
            catch (JsonException err)
            {
                Debug.LogError(err);
            }
        }
    }
}
