/*
 * Named Feather icon components. Each inherits FeatherIcon unchanged and adds no members, so all
 * take the same Size, Color, StrokeWidth and CssClass parameters and render the same svg.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Icons.Components;

public class FeatherArrowUp : FeatherIcon { }

public class FeatherArrowDown : FeatherIcon { }

public class FeatherChevronLeft : FeatherIcon { }

public class FeatherChevronRight : FeatherIcon { }

public class FeatherChevronsLeft : FeatherIcon { }

public class FeatherChevronsRight : FeatherIcon { }

public class FeatherPlusSquare : FeatherIcon { }

public class FeatherExcel : FeatherIcon { }

public class FeatherRefreshCcw : FeatherIcon { }

public class FeatherEye : FeatherIcon { }

public class FeatherEyeOff : FeatherIcon { }

public class FeatherEdit : FeatherIcon { }

public class FeatherDelete : FeatherIcon { }
