/*
 * Groups four string properties, msg, erro, xsd and xml, as a plain holder.
 */
namespace DaltaTro
{
    public class retorno
    {
        public string msg { get; set; }
        public string erro { get; set; }
        public string xsd { get; set; }
        public string xml { get; set; }

    }
}
