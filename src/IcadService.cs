/*
 * Runs the import only when both date bounds are set. It opens an IcadDirectory over the
 * configured range, hands it to the shared ExecuteDirectory step, and disposes the directory's
 * HttpClient once that step returns.
 */
using XmlMapperFatturePa;
using XmlMapperFatturePaAbstractProgram;
using XmlMapperFatturePaServiceIcad.Directory;
using XmlMapperFatturePaServiceIcad.Dto;

namespace XmlMapperFatturePaServiceIcad
{
    public class IcadService : MainService
    {
        public IcadService(Parameters parameters) : base(parameters)
        {
        }

        protected override void ScanDirectories(FatturaPaDao dao)
        {
            // The cast holds because Program.InstantiateParameters always builds IcadParameters.
            var p = (IcadParameters)Parameters;

            if (p.IsValidIcadParameters)
            {
                XmlMapper.Utils.DebugLog(typeof(IcadService), "Executing REST WS ICAD importation", Parameters.RunningAsService);

                using (var icad = new IcadDirectory(p))
                {
                    ExecuteDirectory(icad, dao);
                }
            }
        }
    }
}
