/*
 * Groups four static read-only unsigned sound identifiers under one class with an empty
 * constructor.
 */
namespace Xenologist
{
    class Sounds
    {
        public static readonly uint Sound1;
        public static readonly uint Sound2;
        public static readonly uint Sound3;
        public static readonly uint Sound4;
        public Sounds() { }
    }

}
