/*
 * Finds stored Artifact records by name and type, creating one when none matches, and also reads
 * by id or returns every record. All of this goes through one GenericHandler<Artifact>, which the
 * constructor builds for each instance.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Artifacts
{
    public class ArtifactHandler
    {
        private static ILog Logger = LogManager.GetLogger(typeof(ArtifactHandler));
        protected GenericHandler<Artifact> Handler { get; set; }

        public ArtifactHandler()
        {
            Handler = new GenericHandler<Artifact>(null, null, null);
        }

        /// <summary>
        /// Returns the match from GetFromName if there is one. Otherwise it inserts a new Artifact,
        /// casts the id that Create returns to long, and reads the row back by that id, so the
        /// caller gets the stored record rather than the unsaved object.
        /// </summary>
        public Artifact GetOrCreate(string artifactName, string artifactType)
        {
            var artifact = GetFromName(artifactName, artifactType);
            if (artifact != null) return artifact;

            Logger.Debug($"Creating new file for type '{artifactType}' and name: {artifactName}.");
            var newArtifact = new Artifact(artifactType, artifactName);

            var artifactId = (long) Handler.Create(newArtifact);
            return Handler.Get<long>(artifactId);
        }

        public Artifact GetFromName(string artifactName, string artifactType)
        {
            // The query uses named parameters. When several rows match, only the first in the
            // order Read returns them is kept, and null means no match.
            return Handler
                .Read("ArtifactName=@artifactName AND Type=@artifactType", new Dictionary<string, object>
                {
                    ["@artifactName"] = artifactName,
                    ["@artifactType"] = artifactType
                })
                .FirstOrDefault();
        }

        public Artifact GetArtifact(long artifactId, bool useLock = true)
        {
            return Handler.Get<long>(artifactId, useLock);
        }

        public List<Artifact> ReadAll()
        {
            return Handler.ReadAll();
        }
    }
}
