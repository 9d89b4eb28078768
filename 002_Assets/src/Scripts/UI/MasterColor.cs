/**
 * Requires one or several slaves that do the actual color update (i.e. set sprite color)
 */
public class MasterColor : BaseSlaveColor {
	
}
