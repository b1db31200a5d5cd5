/*
 * Registers two named HttpClient configurations with different server-certificate handling, plus a
 * singleton IHttpClientProvider. The named clients are created by name through IHttpClientFactory.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Mddso.Common.Extensions;

public static class HttpClientRegistrationExtensions
{
    public static IServiceCollection AddHttpClients(this IServiceCollection services)
    {
        // Register secure HTTP client with standard certificate validation
        services.AddHttpClient("SecureClient")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                {
                    // Standard certificate validation - accepts if no SSL policy errors
                    if (errors == SslPolicyErrors.None)
                        return true;

                    // A host name mismatch is rejected outright, even if the chain itself could be
                    // built below.
                    if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
                        return false;

                    if (cert != null)
                    {
                        // For other errors, such as chain problems, a fresh chain is built against
                        // the system trust store with online revocation checking, and the result
                        // of that build decides the outcome.
                        var customChain = new X509Chain();
                        customChain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                        customChain.ChainPolicy.TrustMode = X509ChainTrustMode.System;
                        return customChain.Build(cert);
                    }

                    // With no certificate presented there is nothing to validate, so the
                    // connection is refused.
                    return false;
                }
            });

        // Register insecure HTTP client that bypasses certificate validation
        services.AddHttpClient("InsecureClient")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true
            });

        services.AddSingleton<IHttpClientProvider, HttpClientProvider>();

        return services;
    }
}
