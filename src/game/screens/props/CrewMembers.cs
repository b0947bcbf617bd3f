/// <summary>
/// Holds one crew member's dossier as plain public fields, with every value stored as display-ready
/// text and list-style entries as string arrays. CrewMembers builds fixed instances with object
/// initializers. Nothing here validates or formats the values, and any field left unset in an
/// initializer stays null.
/// </summary>
public class CrewMemberData
{
    public string fullName;
    public string rank;
    public string role;
    public string serviceNumber;
    public string securityClearance;
    public string dateOfBirth;
    public string homeColony;
    public string bloodType;
    /// <summary>
    /// Height and weight are kept as strings, so any arithmetic on them needs parsing first.
    /// </summary>
    public string heightCm;
    public string weightKg;
    public string emergencyContact;
    /// <summary>
    /// awokenDate and timeInHibernation are independent strings; nothing derives one from the
    /// other, so they must be kept consistent by hand.
    /// </summary>
    public string awokenDate;
    public string timeInHibernation;
    /// <summary>
    /// Each array may hold any number of entries; the record shown sets all of them, but a record
    /// that omits one leaves it null rather than empty.
    /// </summary>
    public string[] reasonsForAwakening;
    public string[] serviceRecordEntries;
    public string[] hobbies;
    public string personalNotes;
    public string[] medicalNotes;
    public string psychProfile;
    public string[] commendations;
}

/// <summary>
/// Records are exposed as static readonly fields: the reference cannot be reassigned, but the
/// fields of the shared object stay writable, so a change made through one reader is seen by every
/// other.
/// </summary>
public static class CrewMembers
{
    // Pre-built records for the crew.

    public static readonly CrewMemberData OzzyMandiaz = new CrewMemberData
    {
        fullName = "Ozzy Mandiaz",
        rank = "Chief Engineer",
        role = "Systems Engineering & Life Support",
        serviceNumber = "SCE-7741-M",
        securityClearance = "Level 4 — Senior",
        dateOfBirth = "2041.3.22",
        homeColony = "New Seville, Mars Colony 3",
        bloodType = "O+",
        heightCm = "182",
        weightKg = "81",
        emergencyContact = "Lena Mandiaz (spouse) — New Seville",
        awokenDate = "2154.8.10  02:47",
        timeInHibernation = "112 years 3 months 4 days",
        reasonsForAwakening = new string[] { "Anomalous shipboard activity", "Automation unresolvable problems" },
        serviceRecordEntries = new string[]
        {
            "2061 — Graduated top of class, Martian Engineering Institute",
            "2063 — Assigned to MSV Copernicus, Junior Systems Tech",
            "2067 — Promoted to Senior Engineer after cascading life support failure repair",
            "2071 — Led retrofitting of dual-redundant O2 cycling arrays on Copernicus",
            "2074 — Transferred to Project Exodus crew, pre-launch systems lead",
            "2080 — Completed full systems audit on Exodus vessel. Cleared for departure.",
            "2080.11.3 — Entered hibernation on Exodus departure",
        },
        hobbies = new string[]
        {
            "Amateur xenobotany",
            "Chess (rated 2104 pre-departure)",
            "Guitar — classical and flamenco",
            "Cooking — Martian-Andalusian fusion",
        },
        personalNotes = "Known for exceptional calm under pressure. Keeps a handwritten logbook." +
                        " Requests assignment near hydroponics bay if crew rotation permits.",
        medicalNotes = new string[]
        {
            "Pre-departure checkup passed all metrics (2080.10.15)",
            "Mild arrhythmia noted on hibernation entry — monitored, stable",
            "Post-hibernation wake: slight disorientation (expected), cleared within 6 hours",
        },
        psychProfile = "Highly stable personality index (94th percentile). Strong sense of duty," +
                        " low anxiety baseline. Sociable — recommended for morale duties if situation permits." +
                        " Minor grief response noted re: family separation; counselled pre-departure.",
        commendations = new string[]
        {
            "Martian Systems Excellence Award — 2067",
            "Copernicus Crew Citation for Life Support Recovery — 2067",
            "Project Exodus Pre-Flight Safety Medal — 2080",
        },
    };
}
