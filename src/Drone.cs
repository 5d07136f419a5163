// A flying robot; friendly drones draw the enemies' fire and their shots pierce cover.
public class Drone : Character
{
}
