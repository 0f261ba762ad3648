/*
 * The generic settings: the database connection, from the [db] section of the settings file or the
 * command line, and whether the program runs as a service. Subclasses add their own sections by
 * overriding Load and SaveValues.
 */
using XmlMapper;

namespace XmlMapperFatturePaAbstractProgram
{
    public class Parameters
    {
        public string ConnectionString { get; set; } = "Data Source=fatturepa.db";
        public bool RunningAsService { get; set; }

        public void Load(string path, ExclusionLoadingConstraint constraint)
        {
            Load(constraint, new IniParametersLoader<Parameters>(path, this));
        }

        public void Save(string path)
        {
            var loader = new IniParametersLoader<Parameters>(path, this);
            SaveValues(loader);
            loader.Save();
        }

        protected virtual void Load(ExclusionLoadingConstraint constraint, IniParametersLoader<Parameters> loader)
        {
            if (!constraint["db"])
                loader.SetValue("db", "connection", (o, v) => o.ConnectionString = v);
        }

        protected virtual void SaveValues(IniParametersLoader<Parameters> loader)
        {
            loader.InsertValue("db", "connection", ConnectionString);
        }
    }
}
