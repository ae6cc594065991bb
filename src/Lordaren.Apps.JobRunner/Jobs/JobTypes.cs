/*
 * Fixed numeric ids for each kind of job, with database migration at 1 and the other jobs in the
 * 100s.
 */
namespace Lordaren.Apps.JobRunner.Jobs
{
    public enum JobTypes
    {
        DatabaseMigration = 1,
        QuickMajOctagri = 101,
        FullMajOctagri = 102,
        MajIcBelterexProg = 111,
        MajIcBelterexManuel = 112,
    }
}
