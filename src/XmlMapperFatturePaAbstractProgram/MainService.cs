/*
 * The import service: Run opens the database and hands it to ScanDirectories, which subclasses
 * fill; ExecuteDirectory stores every file of every group of a directory and logs its errors.
 */
using System.Linq;
using XmlMapper;
using XmlMapperDirectory;
using XmlMapperFatturePa;

namespace XmlMapperFatturePaAbstractProgram
{
    public abstract class MainService
    {
        public Parameters Parameters { get; private set; }

        protected MainService(Parameters parameters)
        {
            Parameters = parameters;
        }

        public void Run()
        {
            using (var dao = new FatturaPaDao(Parameters.ConnectionString))
            {
                ScanDirectories(dao);
            }
        }

        protected abstract void ScanDirectories(FatturaPaDao dao);

        protected void ExecuteDirectory(IDirectory directory, FatturaPaDao dao)
        {
            directory.CreateOldDirectory();

            foreach (var group in directory)
            {
                foreach (var file in group.Files)
                    dao.Save(group.Id, file);

                Utils.DebugLog(GetType(), $"{group.Id}: {group.Files.Count()} file salvati", Parameters.RunningAsService);

                foreach (var error in group.Errors)
                    Utils.DebugLog(GetType(), $"{error.Item1}: errore {error.Item2.Message}", Parameters.RunningAsService);

                group.MoveToOldDirectory();
            }
        }
    }
}
