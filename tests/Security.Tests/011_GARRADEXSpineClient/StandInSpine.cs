using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Threading;
using GARRADEX.SpineClient;
using GARRADEX.TicketAPI;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using SpineServer;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Xunit;

namespace Security.Tests.SpineClient
{
    /// <summary>
    /// The Spine stand-in server on a loopback port, with ActivatePOSTURL pointing at it through
    /// ConfigReader's arguments (the first one set stays, so every stand-in of this test run
    /// listens on the same port, one at a time), and the container with the
    /// registrations that CoreBootstrapper and the agent's Bootstrapper make for SpineConnection.
    /// Core is resolved through its own bootstrapper once it builds; until then this mirrors it.
    /// </summary>
    internal sealed class StandInSpine : IDisposable
    {
        public const string OneRole = "100000000001";
        public const string TwoRoles = "100000000002";
        public const string NoRole = "100000000003";

        private static readonly int Port = FreePort();
        private readonly SpineStandInServer server;

        private readonly bool ownsContainer;

        /// <summary>
        /// With no container, one with SpineConnection's registrations is made here. A container
        /// that the bootstrapper configured is used as it is, with the card's signer replaced
        /// (before the connection is first resolved).
        /// </summary>
        public StandInSpine(IUnityContainer container = null, int sessionSeconds = 3600)
        {
            var usersFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.txt");
            server = new SpineStandInServer(Port, usersFile, TimeSpan.FromSeconds(sessionSeconds));
            server.Start();
            ConfigReader.Instance.SetCommandLineArguments(new[] { "ActivatePOSTURL=" + server.Url });

            ownsContainer = container == null;
            Container = container ?? new UnityContainer();
            if (ownsContainer)
            {
                Container.RegisterType<IMode, Mode>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ISetRoleRequestFactory, SetRoleRequestFactory>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IWebRequestResponse, WebRequestResponse>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IManualResetEventWrapper, ManualResetEventWrapper>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ITicketServer, TicketManager>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ISpineConnection, SpineConnection>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IAnalyticsAuthN, GASClient>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IScheduler, TimerScheduler>(new InjectionConstructor(1000));
            }

            // Signing goes through the card's CryptoAPI provider, which only Windows has: the
            // card here is a software key that signs the challenge as the card would.
            Container.RegisterInstance<IChallengeSigner>(new SoftwareCard());
        }

        public IUnityContainer Container { get; }

        public ISpineConnection Spine => Container.Resolve<ISpineConnection>();

        public IEventAggregator Events => Container.Resolve<IEventAggregator>();

        /// <summary>Stops the server before the end of the test.</summary>
        public void StopServer() => server.Dispose();

        /// <summary>A log-in as PinPresenter runs it, from the challenge on.</summary>
        public ISpineConnection LogIn(string uid)
        {
            var spine = Spine;
            spine.RequestChallenge();
            SignWith(uid);
            spine.AuthenticateChallenge();
            return spine;
        }

        public void SignWith(string uid)
        {
            Spine.Readername = "Stand-in Reader 0";
            Spine.Securepin = new SecureString();
            Spine.SetCertificate(SoftwareCard.Certificate(uid));
            Spine.SignChallenge();
        }

        public BlockingCollection<T> Record<TEvent, T>() where TEvent : ThreadAwareEvent<T>, new()
        {
            var payloads = new BlockingCollection<T>();
            Events.GetEvent<TEvent>().Subscribe(payloads.Add, ThreadOption.PublisherThread, true);
            return payloads;
        }

        public static T Next<T>(BlockingCollection<T> payloads, int timeoutMs = 5000)
        {
            T payload;
            Assert.True(payloads.TryTake(out payload, timeoutMs), typeof(T).Name + " not published in time");
            return payload;
        }

        public void Dispose()
        {
            Spine.Disconnect(false);
            if (ownsContainer)
            {
                Container.Dispose();
            }

            server.Dispose();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    /// <summary>
    /// Stands in for the card: a software RSA key and a certificate whose CN is the user's uid.
    /// It signs like CertificateSigner: an attached PKCS#7 of the challenge with the certificate.
    /// </summary>
    internal sealed class SoftwareCard : IChallengeSigner
    {
        private static readonly AsymmetricCipherKeyPair Key = NewKey();
        private static readonly ConcurrentDictionary<string, X509Certificate2> Certificates = new ConcurrentDictionary<string, X509Certificate2>();

        public static X509Certificate2 Certificate(string uid)
        {
            return Certificates.GetOrAdd(uid, cn =>
            {
                var generator = new X509V3CertificateGenerator();
                generator.SetSerialNumber(BigInteger.One);
                generator.SetIssuerDN(new X509Name("CN=Stand-in Card Issuer"));
                generator.SetSubjectDN(new X509Name("CN=" + cn));
                generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
                generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
                generator.SetPublicKey(Key.Public);
                return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", Key.Private)).GetEncoded());
            });
        }

        public string Sign(string challenge, X509Certificate2 certificate, string readerName, SecureString pin)
        {
            var bcCertificate = DotNetUtilities.FromX509Certificate(certificate);
            var generator = new CmsSignedDataGenerator();
            generator.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder().Build(new Asn1SignatureFactory("SHA256WITHRSA", Key.Private), bcCertificate));
            generator.AddCertificates(CollectionUtilities.CreateStore(new[] { bcCertificate }));
            var signed = generator.Generate(new CmsProcessableByteArray(Encoding.UTF8.GetBytes(challenge)), true);
            return Convert.ToBase64String(signed.GetEncoded());
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }
    }
}
