/*
 * Builds the JSON body for one work-card post. PostDocument wraps Cards, which lists Card entries
 * for an employer and branch, and each card holds Details listing CardDetails. The four-argument
 * constructor fills exactly one card with one detail. The parameterless one leaves the lists empty
 * for filling or deserializing.
 */
using System.Text.Json.Serialization;

namespace EvriRex.Models.ErganiObjects
{
    /// <summary>
    /// One work-card submission to the labour registry, serialized with the registry's field names.
    /// </summary>
    public class PostDocument
    {
        public PostDocument() { }

        public PostDocument(string employerAfm, int branch, string comment, CardDetails detail)
        {
            Cards.Card.Add(new Card { EmployerAfm = employerAfm, Branch = branch, Comments = comment });
            // Card[0] is the card just added, since Cards starts with an empty list.
            Cards.Card[0].Details.CardDetails.Add(detail);
        }

        /// <summary>
        /// The nesting properties carry no JsonPropertyName, so they serialize under their C# names
        /// unless serializer options rename them.
        /// </summary>
        public Cards Cards { get; set; } = new();
    }

    public class Cards
    {
        public List<Card> Card { get; set; } = new();
    }

    public class Card
    {
        [JsonPropertyName("f_afm_ergodoti")] public string EmployerAfm { get; set; }
        [JsonPropertyName("f_aa")] public int Branch { get; set; }
        [JsonPropertyName("f_comments")] public string Comments { get; set; }
        public Details Details { get; set; } = new();
    }

    public class Details
    {
        public List<CardDetails> CardDetails { get; set; } = new();
    }

    public class CardDetails
    {
        [JsonPropertyName("f_afm")] public string Afm { get; set; }
        [JsonPropertyName("f_eponymo")] public string Surname { get; set; }
        [JsonPropertyName("f_onoma")] public string Name { get; set; }
        /// <summary>0 clock in, 1 clock out.</summary>
        [JsonPropertyName("f_type")] public int Type { get; set; }
        /// <summary>
        /// ReferenceDate and Date are plain strings, so their format is whatever the caller writes.
        /// </summary>
        [JsonPropertyName("f_reference_date")] public string ReferenceDate { get; set; }
        [JsonPropertyName("f_date")] public string Date { get; set; }
        [JsonPropertyName("f_aitiologia")] public string LateReason { get; set; }
    }
}
