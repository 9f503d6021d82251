/*
 * Contract for any object that carries a settable integer score.
 */
namespace FTM.Research
{
    public interface IScore
    {
        int Score { get; set; }
    }

}
