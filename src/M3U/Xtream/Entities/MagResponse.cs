/*
 * Generic envelope whose payload sits in the public field js rather than in a property.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagResponse<T>
    {
        public T js;

        public MagResponse()
        {
        }
    }
}
