
/*
 * Exposes an IdentifierConfiguration's identifier names to scripts through read-only properties
 * named in lowercase with underscores. Each property reads the wrapped object on every access, so
 * changes to it show through.
 */
namespace ELBELIA.Devices.Scripting
{
    
    public class ScriptIdentifierConfiguration
    {
        private readonly IdentifierConfiguration _configuration;

        public ScriptIdentifierConfiguration(IdentifierConfiguration configuration) {
            // No null check is made, so a null configuration fails only when a property is first
            // read.
            _configuration = configuration;
        }

        public string id1_display_name
        {
            get { return _configuration.Id1DisplayName; }
        }

        public string id1_name
        {
            get { return _configuration.Id1Name; }
        }

        public string id2_display_name
        {
            get { return _configuration.Id2DisplayName; }
        }

       
        public string id3_display_name
        {
            get { return _configuration.Id3DisplayName; }
        }

        public string id3_name
        {
            get { return _configuration.Id3Name; }
        }

        /// <summary>
        /// id_name returns Id2Name; there is no id2_name property.
        /// </summary>
        public string id_name
        {
            get { return _configuration.Id2Name; }
        }
    }
}
