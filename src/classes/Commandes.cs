/*
 * Holds one scale manufacturer's name and its three command strings: weight request, tare and
 * zero. They are set once in the constructor and then only read through getters.
 */
using System.Net.Sockets;

namespace bririZa.classes
{
    internal class Commandes
    {
        #region variables
        private string name;
        private string get_poids;
        private string set_tare;
        private string set_zero;
        #endregion

        #region constructeur
        /// <summary>
        /// The strings are stored as given; callers ASCII-encode them and send them unchanged.
        /// </summary>
        public Commandes(string name, string get_poids, string set_tare, string set_zero)
        {
            this.name = name;
            this.get_poids = get_poids;
            this.set_tare = set_tare;
            this.set_zero = set_zero;
        }
        #endregion

        #region getter seter
        public string Name
        {
            get
            {
                return name;
            }
        }

        public string GetPoids
        {
            get
            {
                return get_poids;
            }
        }

        public string SetTare
        {
            get
            {
                return set_tare;
            }
        }

        public string SetZéro
        {
            get
            {
                return set_zero;
            }
        }
        #endregion

    }
}
