/*
 * Wraps an encoded position string and provides a shared BEGINNING instance. fromString is
 * equivalent to the constructor, and ToString returns the string unchanged, including null.
 */
namespace Purchasing.Amazon.Common
{
    public class Offset
    {
        private const string BEGINNING_ENCODED = "BEGINNING";
        public static readonly Offset BEGINNING = new Offset(BEGINNING_ENCODED);

        private string _encodedOffset ;
        
        public Offset( string offset ) {
            _encodedOffset = offset ;
        }
        
        public static Offset fromString(string encodedOffset) {
            return new Offset(encodedOffset) ;
        }
        
        public override string ToString() {
            return _encodedOffset;
        }
    }
}
