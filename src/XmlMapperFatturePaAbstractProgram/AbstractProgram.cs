/*
 * The program's flow: builds the parameters and the command line (ini, save and the subclass's
 * options), loads the settings file, then either saves the settings or runs the service. Parse
 * errors and any exception are printed, never thrown at the user.
 */
using System;
using System.IO;
using Fclp;

namespace XmlMapperFatturePaAbstractProgram
{
    public abstract class AbstractProgram
    {
        protected abstract MainService IstantiateService(Parameters parameter);

        protected abstract Parameters InstantiateParameters();

        protected virtual void SetFurtherLineCommands(Parameters parameter, FluentCommandLineParser parser, ExclusionLoadingConstraint constraint)
        {
            parser.Setup<string>("connection").Callback(v =>
              {
                  parameter.ConnectionString = v;
                  constraint["db"] = true;
              });
        }

        public void DoMain(string[] args)
        {
            var parameters = InstantiateParameters();
            var parser = new FluentCommandLineParser();
            var constraint = new ExclusionLoadingConstraint();
            var ini = Path.Combine(Directory.GetCurrentDirectory(), "settings.ini");
            var save = false;

            parser.Setup<string>("ini").Callback(v => ini = v);
            parser.Setup<bool>("save").Callback(v => save = v);
            SetFurtherLineCommands(parameters, parser, constraint);

            var errors = parser.Parse(args);
            if (errors.Count > 0)
            {
                Console.WriteLine(string.Join(Environment.NewLine, errors));
                return;
            }

            try
            {
                parameters.Load(ini, constraint);

                if (save)
                    parameters.Save(ini);
                else
                    IstantiateService(parameters).Run();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
