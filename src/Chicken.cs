// The two-legged walker boss: it walks the task's ChickenPlace graph and fights like the tank
// (machine gun, cannon, rockets); its head is its "Object010" part.
public class Chicken : Tank
{
}
