/*
 * Holds five string properties, de, para, assunto, mensagem and anexo, without logic or
 * validation.
 */
namespace DaltaTro
{
    public class classe_sendmail
    {
        public string de { get; set; }
        public string para { get; set; }
        public string assunto { get; set; }
        public string mensagem { get; set; }

        public string anexo { get; set; }


    }
}
