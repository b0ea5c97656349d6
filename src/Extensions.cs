using System;

namespace PedEletronico
{
    /// <summary>
    /// Extensões realizadas aos objetos para melhorar a programação.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Realiza a verificação se o valor é do tipo númerico.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNumeric(this string value)
        {
            double retNum;

            // NumberStyles.Any with the current culture accepts signs, currency symbols, group
            // separators and exponents. Null or empty input returns false.
            return double.TryParse(value, System.Globalization.NumberStyles.Any, null, out retNum );
        } 
        /// <summary>
        /// Compara a palavra passada como protótipo no metodo com todos os valores enviados em Valores[].
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="Valores"></param>
        /// <returns></returns>
        public static bool IN(this string Obj, string[] Valores)
        {
            // Ordinal, case-sensitive match. It scans the whole array and throws when Valores is
            // null.
            bool res = false;
            for (int i = 0; i < Valores.Length; i++)
            {
                if (Obj == Valores[i]) { res = true; }
            }
            return res;
        }
    }
}
