namespace DorsaLix
{
}
