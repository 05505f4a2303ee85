// Substitut (stand-in) du client e-PMSI (ePOP3), indisponible : la transmission dépose le panier
// dans le dossier de dépôt de la configuration au lieu de l'envoyer à la plateforme.
using System;
using System.IO;

namespace Quatevia.ePOP3.Interface.Client
{
    public static class ClientTransmitter
    {
        public static void TransmitBasket(Basket basket, EPOPClientConfiguration configuration)
        {
            if (string.IsNullOrEmpty(configuration.EpmsiUser) || string.IsNullOrEmpty(configuration.EpmsiPassword))
            {
                throw new Exception("Identifiant ou mot de passe e-PMSI manquant : transmission annulée");
            }
            Directory.CreateDirectory(configuration.RepertoireDepot);
            basket.Export(configuration.RepertoireDepot);
        }
    }
}
