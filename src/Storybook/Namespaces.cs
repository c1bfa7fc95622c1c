// Namespaces that the first commit's files name in using lines and that hold no types of their own.
namespace Storybook.Characters { }
namespace Storybook.Clothes { }
namespace Storybook.ConditionalExpression { }
namespace Storybook.FSMHelpers { }
namespace Storybook.Interactions { }
namespace Storybook.Menus { }
namespace Storybook.Player.Projectiles { }
namespace Storybook.SaveSystems { }
namespace Storybook.Serializable { }
namespace Storybook.Simple { }
