namespace FendeVio.Core.Processing.ActionAlerts
{
    /// <summary>
    /// A single alert that asks the user to act.
    /// </summary>
    public class ActionAlert
    {
        public ActionAlert(
            string code,
            string title,
            string body,
            string? actionLabel = null,
            string? elevationId = null,
            string? entranceId = null)
        {
            // An empty code would make different alerts share an Id made only of the other fields.
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentException("An action alert needs a code so it can be resolved later.", nameof(code));
            }

            Code = code;
            Title = title;
            Body = body;
            ActionLabel = actionLabel;
            ElevationId = elevationId;
            EntranceId = entranceId;
        }

        /// <summary>
        /// Stable identity for raising and resolving.
        /// </summary>
        public string Id => MakeId(Code, ElevationId, EntranceId);

        public string Code { get; }

        /// <summary>
        /// Title, Body and ActionLabel are settable internally so that a repeat Raise can update
        /// the wording of an existing alert.
        /// </summary>
        public string Title { get; internal set; }

        public string Body { get; internal set; }

        /// <summary>
        /// An imperative label for the affordance ("Pick a profile"); null when informational.
        /// </summary>
        public string? ActionLabel { get; internal set; }

        /// <summary>
        /// The job-domain object the alert is about, when there is one.
        /// </summary>
        public string? ElevationId { get; }

        public string? EntranceId { get; }

        public bool IsDismissed { get; internal set; }

        public static string MakeId(string code, string? elevationId, string? entranceId)
        {
            return $"{code}|{elevationId}|{entranceId}";
        }
    }
}
