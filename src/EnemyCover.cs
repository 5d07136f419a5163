// A cover of the enemies' side; the hive sends spawned enemies to free ones.
public class EnemyCover : Cover
{
}
