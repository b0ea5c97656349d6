namespace PedEletronico
{
    public static class Extensions
    {
        public static bool IN(this string Obj, string[] Valores)
        {
            bool Ret=false;
            for (int t = 0; t < Valores.Length; t++)
            {
                if (Obj==Valores[t])
                    Ret = true;
            }
            return Ret;
        }
    }
}
