using System;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Target-Wert
    /// </summary>
    public class PathLenValue
    {
        /// <summary>
        /// Amount is meaningful only when Status is Limited.
        /// </summary>
        private int i_Amount;
        private PathLenValueEnum i_Status;

        /// <summary>
        /// Nimmt den kleineren PathLenValue aus zwei Values
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns>den PathLenValue, welcher das kleinere Amount hat</returns>
        public static PathLenValue Min(PathLenValue a, PathLenValue b)
        {
            // Unlimited acts as the identity. For example, Min(Unlimited, 3) = 3, and Min(2, 5) =
            // 2.
            if (a == null || b == null)
                throw new ArgumentNullException();
                
            // Falls die Amounts unbegrenzt sind, klonen und ausgeben.            
            if (a.Status == PathLenValueEnum.Unlimited)
                return new PathLenValue(b);

            if (b.Status == PathLenValueEnum.Unlimited)
                return new PathLenValue(a);

            // Der kleinere PathLenValue ist der, der den kleineren Amount hat.
            return new PathLenValue(Math.Min(a.Amount, b.Amount)); 
        }

        /// <summary>
        /// Fügt eine Zahl ein, welche dem Amount hinzugefügt wird
        /// </summary>
        /// <param name="l_num"></param>
        /// <returns></returns>
        public PathLenValue Add(long l_num)
        {
            if (Status == PathLenValueEnum.Unlimited)
                return new PathLenValue(PathLenValueEnum.Unlimited);
            // The sum is cast to int without a check, so a large l_num wraps around. For example,
            // 3 + 2 gives 5.
            return new PathLenValue((int)(Amount + l_num));
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="amount"></param>
        public PathLenValue(int amount)
        {
            i_Amount = amount;
            i_Status = PathLenValueEnum.Limited;
        }

        /// <summary>
        /// Kopierkonstruktor
        /// </summary>
        /// <param name="l"></param>
        public PathLenValue(PathLenValue l)
        {
            this.i_Amount = l.Amount;
            this.i_Status = l.Status;
        }

        /// <summary>
        /// Konstruktor für unbegrenzt
        /// </summary>
        public PathLenValue(PathLenValueEnum status)
        {
            // Amount stays 0 here.
            i_Status = status;
        }

        /// <summary>
        /// Das Amount
        /// </summary>
        public int Amount
        {
            get
            {
                return i_Amount;
            }
        }

        /// <summary>
        /// Unlimited oder limited
        /// </summary>
        public PathLenValueEnum Status
        {
            get
            {
                return i_Status;
            }
        }

        /// <summary>
        /// Aufzählung der möglichen Zustände
        /// </summary>
        public enum PathLenValueEnum
        {
            /// <summary>
            /// Unbeschränkt
            /// </summary>
            Unlimited,
            /// <summary>
            /// Beschränkt
            /// </summary>
            Limited
        }
    }
}
