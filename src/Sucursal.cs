/*
 * Pairs a numeric ID with a name; ToString returns just the name.
 */
namespace CoffeeLibrary
{
    public class Sucursal
    {
        public long ID { get; set; }
        public string Nombre { get; set; }

        public override string ToString()
        {
            return Nombre;
        }
    }
}
