/*
 * Holds the remote-service settings on top of the generic Parameters, loads and saves them under
 * the icad INI section, and turns them into the signed JSON request body. Dal and Al are the
 * stored form, as dd-MM-yyyy text, and From and To parse and format them. Split passes the range
 * to the shared SplitParameter helper with a callback that builds IcadSplittedParameters. Each of
 * those keeps its own dates but reads every other setting from the original, so every piece signs
 * and posts with the same key, codes and URL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using XmlMapper;
using XmlMapper.Crypt;
using XmlMapper.Dto;
using XmlMapperFatturePaAbstractProgram;

namespace XmlMapperFatturePaServiceIcad.Dto
{
    public class IcadParameters : Parameters, ISplittable<IcadParameters>
    {
        private static readonly TimeSpan MinimumSplitInterval = TimeSpan.FromDays(1);

        public virtual EncryptedString Key { get; set; }
        public string Dal { get; set; }
        public string Al { get; set; }

        public DateTime From
        {
            // ParseExact throws FormatException unless Dal is a two-digit day, two-digit month and
            // four-digit year joined by dashes. The setter writes that same form and drops any
            // time of day.
            get { return DateTime.ParseExact(Dal, "dd-MM-yyyy", CultureInfo.InvariantCulture); }
            set { Dal = value.ToString("dd-MM-yyyy"); }
        }

        public DateTime To
        {
            get { return DateTime.ParseExact(Al, "dd-MM-yyyy", CultureInfo.InvariantCulture); }
            set { Al = value.ToString("dd-MM-yyyy"); }
        }

        public virtual string Retista { get; set; }
        public virtual string Impianto { get; set; }

        /// <summary>
        /// Only the dates are checked here, and Key must also be set before HashCode runs, since it
        /// reads Key.Value.
        /// </summary>
        public bool IsValidIcadParameters { get { return !string.IsNullOrWhiteSpace(Dal) && !string.IsNullOrWhiteSpace(Al); } }

        public virtual bool Interno { get; set; } = true;

        public virtual string Url { get; set; } = "https://exportservice-selfnet.icadsistemi.com/MultiPOService.svc";

        public string HashCode()
        {
            // When Interno is false, impianto is passed as null, so the hash falls back to
            // Retista. ToJsonRequest drops Impianto by the same rule, which keeps the body and the
            // hash in step.
            if (Interno)
                return IcadUtils.ComputeHash(Dal, Al, Key.Value, Retista, Impianto);
            else
                return IcadUtils.ComputeHash(Dal, Al, Key.Value, Retista, null);
        }

        public IEnumerable<IcadParameters> Split(TimeSpan span)
        {
            return this.SplitParameter<IcadParameters, IcadParameters>(span, (main, from, to) => new IcadSplittedParameters(main) { From = from, To = to});
        }

        protected override void Load(ExclusionLoadingConstraint constraint, IniParametersLoader<Parameters> loader)
        {
            // Load generic parameters before
            base.Load(constraint, loader);

            // If any icad command-line option set this flag, no icad INI value is read, not even
            // the ones the command line left unset.
            if (!constraint["icad"])
            {
                loader.SetValue("icad", "key", CastAction((o, v) => o.Key = new EncryptedString(v, true)));
                loader.SetValue("icad", "dal", CastAction((o, v) => o.Dal = v));
                loader.SetValue("icad", "al", CastAction((o, v) => o.Al = v));
                loader.SetValue("icad", "retista", CastAction((o, v) => o.Retista = v));
                loader.SetValue("icad", "impianto", CastAction((o, v) => o.Impianto = v));
                // bool.Parse accepts only true or false, in any letter case, and throws
                // FormatException otherwise.
                loader.SetValue("icad", "interno", CastAction((o, v) => o.Interno = bool.Parse(v)));
                loader.SetValue("icad", "url", CastAction((o, v) => o.Url = v));
            }
        }

        /// <summary>
        /// Writes the same section and keys that Load reads, so a saved file loads back into the
        /// same values.
        /// </summary>
        protected override void SaveValues(IniParametersLoader<Parameters> loader)
        {
            // Save generic parameters before
            base.SaveValues(loader);

            // And now save own ones
            loader.InsertValue("icad", "key", Key);
            loader.InsertValue("icad", "dal", Dal);
            loader.InsertValue("icad", "al", Al);
            loader.InsertValue("icad", "retista", Retista);
            loader.InsertValue("icad", "impianto", Impianto);
            loader.InsertValue("icad", "interno", Interno);
            loader.InsertValue("icad", "url", Url);
        }

        /// <summary>
        /// Adapts a setter typed on IcadParameters to the loader's base-typed callback; the cast
        /// throws if the loader passes a different Parameters subtype.
        /// </summary>
        private Action<Parameters, string> CastAction(Action<IcadParameters, string> action)
        {
            return (o, v) => action((IcadParameters)o, v);
        }

        public IcadJsonRequest ToJsonRequest()
        {
            return new IcadJsonRequest
            {
                Dal = Dal,
                Al = Al,
                Retista = Retista,
                Impianto = Interno ? Impianto : null,
                HashCode = HashCode()
            };
        }
    }

    /// <summary>
    /// Only Dal and Al live in the split instance, and these getters forward everything else to
    /// _origin, so they return the origin's current values.
    /// </summary>
    class IcadSplittedParameters : IcadParameters
    {
        private readonly IcadParameters _origin;

        public override EncryptedString Key
        {
            get { return _origin.Key; }
        }

        public override string Retista
        {
            get { return _origin.Retista; }
        }

        public override string Impianto
        {
            get { return _origin.Impianto; }
        }

        public override bool Interno
        {
            get { return _origin.Interno; }
        }

        public override string Url
        {
            get { return _origin.Url; }
        }

        public IcadSplittedParameters(IcadParameters origin)
        {
            _origin = origin;
        }
    }

    /// <summary>
    /// JSON request body, where the attributes map each property to the field name the service
    /// reads and Esiti defaults to true.
    /// </summary>
    public class IcadJsonRequest
    {
        [Newtonsoft.Json.JsonProperty("da")]
        public string Dal { get; set; }

        [Newtonsoft.Json.JsonProperty("a")]
        public string Al { get; set; }

        [Newtonsoft.Json.JsonProperty("retista")]
        public string Retista { get; set; }

        [Newtonsoft.Json.JsonProperty("impianto")]
        public string Impianto { get; set; }

        [Newtonsoft.Json.JsonProperty("hashedString")]
        public string HashCode { get; set; }

        [Newtonsoft.Json.JsonProperty("esiti")]
        public bool Esiti { get; set; } = true;
    }
}
