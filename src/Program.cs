/*
 * Plugs the remote invoice service and its parameter type into the shared AbstractProgram flow
 * that DoMain starts. The two factory overrides must stay paired, because IcadService casts its
 * Parameters to IcadParameters. SetFurtherLineCommands adds the service's command-line options,
 * and every one of them also sets the "icad" exclusion flag. IcadParameters.Load checks that flag
 * and then skips the whole icad INI section. So giving any single option on the command line means
 * the other icad values come only from the command line or from defaults.
 */
using Fclp;
using XmlMapper.Crypt;
using XmlMapperFatturePaAbstractProgram;
using XmlMapperFatturePaServiceIcad.Dto;

namespace XmlMapperFatturePaServiceIcad
{
    public class Program : AbstractProgram
    {
        public static void Main(string[] args)
        {
            var program = new Program();

            program.DoMain(args);
        }

        /**************************************************************************/

        protected override MainService IstantiateService(Parameters parameter)
        {
            return new IcadService(parameter);
        }

        /**************************************************************************/

        protected override Parameters InstantiateParameters()
        {
            return new IcadParameters();
        }

        /**************************************************************************/

        protected override void SetFurtherLineCommands(Parameters parameter, FluentCommandLineParser parser, ExclusionLoadingConstraint constraint)
        {
            // Parse into generic Parameters
            base.SetFurtherLineCommands(parameter, parser, constraint);

            // Cast to ICAD-specific class
            var icadParameters = (IcadParameters)parameter;

            // The key arrives as plain text and goes through EncryptedString's explicit
            // conversion, while the INI path builds it with the two-argument constructor.
            parser.Setup<string>("key").Callback(v =>
              {
                  icadParameters.Key = (EncryptedString)v;
                  constraint["icad"] = true;
              });
            parser.Setup<string>("dal").Callback(v =>
              {
                  icadParameters.Dal = v;
                  constraint["icad"] = true;
              });
            parser.Setup<string>("al").Callback(v =>
              {
                  icadParameters.Al = v;
                  constraint["icad"] = true;
              });
            parser.Setup<string>("retista").Callback(v =>
              {
                  icadParameters.Retista = v;
                  constraint["icad"] = true;
              });
            parser.Setup<string>("impianto").Callback(v =>
              {
                  icadParameters.Impianto = v;
                  constraint["icad"] = true;
              });
            // This option is typed as bool, so the parser turns the argument into a value before
            // the callback runs.
            parser.Setup<bool>("interno").Callback(v =>
              {
                  icadParameters.Interno = v;
                  constraint["icad"] = true;
              });
            parser.Setup<string>("url").Callback(v =>
              {
                  icadParameters.Url = v;
                  constraint["icad"] = true;
              });
        }
    }
}
