// Part of the stand-in in Server.cs: the Tix server (TixWithdraw, Switch, TixSession; signed
// NetworkDataPackageAsnXml in and out). A billing service: accounts are those of the --client
// certificates, with no balance and not postpaid, so a withdrawal is answered NoMoney; only a
// caller in the same process (a test) can give an account Tix with Credit. The replies are signed
// with the stand-in's own key, which is not the Tix server's (Global.TixServerCertificate).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using AlleLio.Cryptography;
using AlleLio.Tix;

namespace Servers
{
    public class TixServer
    {
        public const string Namespace = "http://tix.allelio.example/";

        private class Account
        {
            public double Balance;
        }

        private readonly IDictionary<string, Certificate> clients;
        private readonly RSA key;
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();

        public TixServer(IDictionary<string, Certificate> clients, X509Certificate2 key)
        {
            this.clients = clients;
            // Without a --key certificate that holds a private key, the replies are signed with a
            // new 2048-bit key made at each start, so their signatures also change from run to
            // run; the real Tix server signs with the key of Global.TixServerCertificate.
            this.key = key != null && key.HasPrivateKey ? key.GetRSAPrivateKey() : new RSACryptoServiceProvider(2048);
        }

        /// <summary>Gives an account Tix (for tests only; the service itself sells none).</summary>
        public void Credit(string accountID, double tix)
        {
            lock (this.accounts)
            {
                this.GetAccount(accountID).Balance += tix;
            }
        }

        public byte[] Handle(string operation, byte[] request)
        {
            object response = null;
            Exception error = null;
            string accountID = null;
            try
            {
                Type type = operation == "TixWithdraw" ? typeof(TixRequest)
                    : operation == "Switch" ? typeof(SwitchRequest)
                    : operation == "TixSession" ? typeof(SessionRequest)
                    : null;
                if (type == null)
                    throw new InvalidOperationException("Unbekannte Operation: " + operation);
                NetworkDataPackageAsnXml package = new NetworkDataPackageAsnXml(NetworkDataType.AccountID, request, type);
                accountID = package.AccountID;
                response = this.Answer(package);
            }
            catch (Exception e)
            {
                error = e;
            }
            NetworkDataPackageAsnXml reply = new NetworkDataPackageAsnXml(response, error, accountID);
            reply.SignedData.EncryptedHash = new AsnBitString(
                this.key.SignData(reply.SignedData.ToBeSigned.Binary, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            return reply.SignedData.Binary;
        }

        private object Answer(NetworkDataPackageAsnXml package)
        {
            Certificate certificate = null;
            bool known = package.AccountID != null && this.clients.TryGetValue(package.AccountID, out certificate);
            bool signed = known && package.SignedData.Verify(certificate);
            lock (this.accounts)
            {
                TixRequest withdraw = package.Userdata as TixRequest;
                if (withdraw != null)
                {
                    TixResponse response = new TixResponse();
                    if (!known)
                    {
                        response.Validation = ValidationResult.NoAccount;
                        response.Comment = "Das Konto " + package.AccountID + " ist nicht bekannt.";
                        return response;
                    }
                    if (!signed)
                    {
                        response.Validation = ValidationResult.SignatureInvalid;
                        response.Comment = "Die Signatur der Anfrage ist ungültig.";
                        return response;
                    }
                    Account account = this.GetAccount(package.AccountID);
                    if (account.Balance < withdraw.TixNumber)
                    {
                        response.Validation = ValidationResult.NoMoney;
                        response.Comment = "Das Guthaben des Kontos reicht nicht aus.";
                        response.Tix = account.Balance;
                        return response;
                    }
                    account.Balance -= withdraw.TixNumber;
                    response.Validation = ValidationResult.OK;
                    response.Tix = account.Balance;
                    return response;
                }
                if (!known)
                    throw new AlleLio.Tix.Exceptions.AccountException("Das Konto " + package.AccountID + " ist nicht bekannt.");
                if (!signed)
                    throw new AlleLio.Tix.Exceptions.SignatureException("Die Signatur der Anfrage ist ungültig.");
                if (package.Userdata is SwitchRequest)
                {
                    SwitchResponse response = new SwitchResponse();
                    response.Success = true;
                    return response;
                }
                SessionResponse session = new SessionResponse();
                session.Tix = this.GetAccount(package.AccountID).Balance;
                session.Postpaid = false;
                return session;
            }
        }

        private Account GetAccount(string accountID)
        {
            Account account;
            if (!this.accounts.TryGetValue(accountID, out account))
                this.accounts[accountID] = account = new Account();
            return account;
        }
    }
}
