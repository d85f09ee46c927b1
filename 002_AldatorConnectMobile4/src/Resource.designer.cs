#pragma warning disable 1591

namespace Aldator.ConnectMobile4 {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
			global::Xamarin.Essentials.Resource.Attribute.alpha = global::Aldator.ConnectMobile4.Resource.Attribute.alpha;
			global::Xamarin.Essentials.Resource.Attribute.coordinatorLayoutStyle = global::Aldator.ConnectMobile4.Resource.Attribute.coordinatorLayoutStyle;
			global::Xamarin.Essentials.Resource.Attribute.font = global::Aldator.ConnectMobile4.Resource.Attribute.font;
			global::Xamarin.Essentials.Resource.Attribute.fontProviderAuthority = global::Aldator.ConnectMobile4.Resource.Attribute.fontProviderAuthority;
			global::Xamarin.Essentials.Resource.Attribute.fontProviderCerts = global::Aldator.ConnectMobile4.Resource.Attribute.fontProviderCerts;
			global::Xamarin.Essentials.Resource.Attribute.fontProviderFetchStrategy = global::Aldator.ConnectMobile4.Resource.Attribute.fontProviderFetchStrategy;
			global::Xamarin.Essentials.Resource.Attribute.fontProviderFetchTimeout = global::Aldator.ConnectMobile4.Resource.Attribute.fontProviderFetchTimeout;
			global::Xamarin.Essentials.Resource.Attribute.fontProviderPackage = global::Aldator.ConnectMobile4.Resource.Attribute.fontProviderPackage;
			global::Xamarin.Essentials.Resource.Attribute.fontProviderQuery = global::Aldator.ConnectMobile4.Resource.Attribute.fontProviderQuery;
			global::Xamarin.Essentials.Resource.Attribute.fontStyle = global::Aldator.ConnectMobile4.Resource.Attribute.fontStyle;
			global::Xamarin.Essentials.Resource.Attribute.fontVariationSettings = global::Aldator.ConnectMobile4.Resource.Attribute.fontVariationSettings;
			global::Xamarin.Essentials.Resource.Attribute.fontWeight = global::Aldator.ConnectMobile4.Resource.Attribute.fontWeight;
			global::Xamarin.Essentials.Resource.Attribute.keylines = global::Aldator.ConnectMobile4.Resource.Attribute.keylines;
			global::Xamarin.Essentials.Resource.Attribute.layout_anchor = global::Aldator.ConnectMobile4.Resource.Attribute.layout_anchor;
			global::Xamarin.Essentials.Resource.Attribute.layout_anchorGravity = global::Aldator.ConnectMobile4.Resource.Attribute.layout_anchorGravity;
			global::Xamarin.Essentials.Resource.Attribute.layout_behavior = global::Aldator.ConnectMobile4.Resource.Attribute.layout_behavior;
			global::Xamarin.Essentials.Resource.Attribute.layout_dodgeInsetEdges = global::Aldator.ConnectMobile4.Resource.Attribute.layout_dodgeInsetEdges;
			global::Xamarin.Essentials.Resource.Attribute.layout_insetEdge = global::Aldator.ConnectMobile4.Resource.Attribute.layout_insetEdge;
			global::Xamarin.Essentials.Resource.Attribute.layout_keyline = global::Aldator.ConnectMobile4.Resource.Attribute.layout_keyline;
			global::Xamarin.Essentials.Resource.Attribute.statusBarBackground = global::Aldator.ConnectMobile4.Resource.Attribute.statusBarBackground;
			global::Xamarin.Essentials.Resource.Attribute.ttcIndex = global::Aldator.ConnectMobile4.Resource.Attribute.ttcIndex;
			global::Xamarin.Essentials.Resource.Color.browser_actions_bg_grey = global::Aldator.ConnectMobile4.Resource.Color.browser_actions_bg_grey;
			global::Xamarin.Essentials.Resource.Color.browser_actions_divider_color = global::Aldator.ConnectMobile4.Resource.Color.browser_actions_divider_color;
			global::Xamarin.Essentials.Resource.Color.browser_actions_text_color = global::Aldator.ConnectMobile4.Resource.Color.browser_actions_text_color;
			global::Xamarin.Essentials.Resource.Color.browser_actions_title_color = global::Aldator.ConnectMobile4.Resource.Color.browser_actions_title_color;
			global::Xamarin.Essentials.Resource.Color.notification_action_color_filter = global::Aldator.ConnectMobile4.Resource.Color.notification_action_color_filter;
			global::Xamarin.Essentials.Resource.Color.notification_icon_bg_color = global::Aldator.ConnectMobile4.Resource.Color.notification_icon_bg_color;
			global::Xamarin.Essentials.Resource.Color.ripple_material_light = global::Aldator.ConnectMobile4.Resource.Color.ripple_material_light;
			global::Xamarin.Essentials.Resource.Color.secondary_text_default_material_light = global::Aldator.ConnectMobile4.Resource.Color.secondary_text_default_material_light;
			global::Xamarin.Essentials.Resource.Dimension.browser_actions_context_menu_max_width = global::Aldator.ConnectMobile4.Resource.Dimension.browser_actions_context_menu_max_width;
			global::Xamarin.Essentials.Resource.Dimension.browser_actions_context_menu_min_padding = global::Aldator.ConnectMobile4.Resource.Dimension.browser_actions_context_menu_min_padding;
			global::Xamarin.Essentials.Resource.Dimension.compat_button_inset_horizontal_material = global::Aldator.ConnectMobile4.Resource.Dimension.compat_button_inset_horizontal_material;
			global::Xamarin.Essentials.Resource.Dimension.compat_button_inset_vertical_material = global::Aldator.ConnectMobile4.Resource.Dimension.compat_button_inset_vertical_material;
			global::Xamarin.Essentials.Resource.Dimension.compat_button_padding_horizontal_material = global::Aldator.ConnectMobile4.Resource.Dimension.compat_button_padding_horizontal_material;
			global::Xamarin.Essentials.Resource.Dimension.compat_button_padding_vertical_material = global::Aldator.ConnectMobile4.Resource.Dimension.compat_button_padding_vertical_material;
			global::Xamarin.Essentials.Resource.Dimension.compat_control_corner_material = global::Aldator.ConnectMobile4.Resource.Dimension.compat_control_corner_material;
			global::Xamarin.Essentials.Resource.Dimension.compat_notification_large_icon_max_height = global::Aldator.ConnectMobile4.Resource.Dimension.compat_notification_large_icon_max_height;
			global::Xamarin.Essentials.Resource.Dimension.compat_notification_large_icon_max_width = global::Aldator.ConnectMobile4.Resource.Dimension.compat_notification_large_icon_max_width;
			global::Xamarin.Essentials.Resource.Dimension.notification_action_icon_size = global::Aldator.ConnectMobile4.Resource.Dimension.notification_action_icon_size;
			global::Xamarin.Essentials.Resource.Dimension.notification_action_text_size = global::Aldator.ConnectMobile4.Resource.Dimension.notification_action_text_size;
			global::Xamarin.Essentials.Resource.Dimension.notification_big_circle_margin = global::Aldator.ConnectMobile4.Resource.Dimension.notification_big_circle_margin;
			global::Xamarin.Essentials.Resource.Dimension.notification_content_margin_start = global::Aldator.ConnectMobile4.Resource.Dimension.notification_content_margin_start;
			global::Xamarin.Essentials.Resource.Dimension.notification_large_icon_height = global::Aldator.ConnectMobile4.Resource.Dimension.notification_large_icon_height;
			global::Xamarin.Essentials.Resource.Dimension.notification_large_icon_width = global::Aldator.ConnectMobile4.Resource.Dimension.notification_large_icon_width;
			global::Xamarin.Essentials.Resource.Dimension.notification_main_column_padding_top = global::Aldator.ConnectMobile4.Resource.Dimension.notification_main_column_padding_top;
			global::Xamarin.Essentials.Resource.Dimension.notification_media_narrow_margin = global::Aldator.ConnectMobile4.Resource.Dimension.notification_media_narrow_margin;
			global::Xamarin.Essentials.Resource.Dimension.notification_right_icon_size = global::Aldator.ConnectMobile4.Resource.Dimension.notification_right_icon_size;
			global::Xamarin.Essentials.Resource.Dimension.notification_right_side_padding_top = global::Aldator.ConnectMobile4.Resource.Dimension.notification_right_side_padding_top;
			global::Xamarin.Essentials.Resource.Dimension.notification_small_icon_background_padding = global::Aldator.ConnectMobile4.Resource.Dimension.notification_small_icon_background_padding;
			global::Xamarin.Essentials.Resource.Dimension.notification_small_icon_size_as_large = global::Aldator.ConnectMobile4.Resource.Dimension.notification_small_icon_size_as_large;
			global::Xamarin.Essentials.Resource.Dimension.notification_subtext_size = global::Aldator.ConnectMobile4.Resource.Dimension.notification_subtext_size;
			global::Xamarin.Essentials.Resource.Dimension.notification_top_pad = global::Aldator.ConnectMobile4.Resource.Dimension.notification_top_pad;
			global::Xamarin.Essentials.Resource.Dimension.notification_top_pad_large_text = global::Aldator.ConnectMobile4.Resource.Dimension.notification_top_pad_large_text;
			global::Xamarin.Essentials.Resource.Drawable.notification_action_background = global::Aldator.ConnectMobile4.Resource.Drawable.notification_action_background;
			global::Xamarin.Essentials.Resource.Drawable.notification_bg = global::Aldator.ConnectMobile4.Resource.Drawable.notification_bg;
			global::Xamarin.Essentials.Resource.Drawable.notification_bg_low = global::Aldator.ConnectMobile4.Resource.Drawable.notification_bg_low;
			global::Xamarin.Essentials.Resource.Drawable.notification_bg_low_normal = global::Aldator.ConnectMobile4.Resource.Drawable.notification_bg_low_normal;
			global::Xamarin.Essentials.Resource.Drawable.notification_bg_low_pressed = global::Aldator.ConnectMobile4.Resource.Drawable.notification_bg_low_pressed;
			global::Xamarin.Essentials.Resource.Drawable.notification_bg_normal = global::Aldator.ConnectMobile4.Resource.Drawable.notification_bg_normal;
			global::Xamarin.Essentials.Resource.Drawable.notification_bg_normal_pressed = global::Aldator.ConnectMobile4.Resource.Drawable.notification_bg_normal_pressed;
			global::Xamarin.Essentials.Resource.Drawable.notification_icon_background = global::Aldator.ConnectMobile4.Resource.Drawable.notification_icon_background;
			global::Xamarin.Essentials.Resource.Drawable.notification_template_icon_bg = global::Aldator.ConnectMobile4.Resource.Drawable.notification_template_icon_bg;
			global::Xamarin.Essentials.Resource.Drawable.notification_template_icon_low_bg = global::Aldator.ConnectMobile4.Resource.Drawable.notification_template_icon_low_bg;
			global::Xamarin.Essentials.Resource.Drawable.notification_tile_bg = global::Aldator.ConnectMobile4.Resource.Drawable.notification_tile_bg;
			global::Xamarin.Essentials.Resource.Drawable.notify_panel_notification_icon_bg = global::Aldator.ConnectMobile4.Resource.Drawable.notify_panel_notification_icon_bg;
			global::Xamarin.Essentials.Resource.Id.action_container = global::Aldator.ConnectMobile4.Resource.Id.action_container;
			global::Xamarin.Essentials.Resource.Id.action_divider = global::Aldator.ConnectMobile4.Resource.Id.action_divider;
			global::Xamarin.Essentials.Resource.Id.action_image = global::Aldator.ConnectMobile4.Resource.Id.action_image;
			global::Xamarin.Essentials.Resource.Id.action_text = global::Aldator.ConnectMobile4.Resource.Id.action_text;
			global::Xamarin.Essentials.Resource.Id.actions = global::Aldator.ConnectMobile4.Resource.Id.actions;
			global::Xamarin.Essentials.Resource.Id.all = global::Aldator.ConnectMobile4.Resource.Id.all;
			global::Xamarin.Essentials.Resource.Id.async = global::Aldator.ConnectMobile4.Resource.Id.async;
			global::Xamarin.Essentials.Resource.Id.blocking = global::Aldator.ConnectMobile4.Resource.Id.blocking;
			global::Xamarin.Essentials.Resource.Id.bottom = global::Aldator.ConnectMobile4.Resource.Id.bottom;
			global::Xamarin.Essentials.Resource.Id.browser_actions_header_text = global::Aldator.ConnectMobile4.Resource.Id.browser_actions_header_text;
			global::Xamarin.Essentials.Resource.Id.browser_actions_menu_item_icon = global::Aldator.ConnectMobile4.Resource.Id.browser_actions_menu_item_icon;
			global::Xamarin.Essentials.Resource.Id.browser_actions_menu_item_text = global::Aldator.ConnectMobile4.Resource.Id.browser_actions_menu_item_text;
			global::Xamarin.Essentials.Resource.Id.browser_actions_menu_items = global::Aldator.ConnectMobile4.Resource.Id.browser_actions_menu_items;
			global::Xamarin.Essentials.Resource.Id.browser_actions_menu_view = global::Aldator.ConnectMobile4.Resource.Id.browser_actions_menu_view;
			global::Xamarin.Essentials.Resource.Id.center = global::Aldator.ConnectMobile4.Resource.Id.center;
			global::Xamarin.Essentials.Resource.Id.center_horizontal = global::Aldator.ConnectMobile4.Resource.Id.center_horizontal;
			global::Xamarin.Essentials.Resource.Id.center_vertical = global::Aldator.ConnectMobile4.Resource.Id.center_vertical;
			global::Xamarin.Essentials.Resource.Id.chronometer = global::Aldator.ConnectMobile4.Resource.Id.chronometer;
			global::Xamarin.Essentials.Resource.Id.clip_horizontal = global::Aldator.ConnectMobile4.Resource.Id.clip_horizontal;
			global::Xamarin.Essentials.Resource.Id.clip_vertical = global::Aldator.ConnectMobile4.Resource.Id.clip_vertical;
			global::Xamarin.Essentials.Resource.Id.end = global::Aldator.ConnectMobile4.Resource.Id.end;
			global::Xamarin.Essentials.Resource.Id.fill = global::Aldator.ConnectMobile4.Resource.Id.fill;
			global::Xamarin.Essentials.Resource.Id.fill_horizontal = global::Aldator.ConnectMobile4.Resource.Id.fill_horizontal;
			global::Xamarin.Essentials.Resource.Id.fill_vertical = global::Aldator.ConnectMobile4.Resource.Id.fill_vertical;
			global::Xamarin.Essentials.Resource.Id.forever = global::Aldator.ConnectMobile4.Resource.Id.forever;
			global::Xamarin.Essentials.Resource.Id.icon = global::Aldator.ConnectMobile4.Resource.Id.icon;
			global::Xamarin.Essentials.Resource.Id.icon_group = global::Aldator.ConnectMobile4.Resource.Id.icon_group;
			global::Xamarin.Essentials.Resource.Id.info = global::Aldator.ConnectMobile4.Resource.Id.info;
			global::Xamarin.Essentials.Resource.Id.italic = global::Aldator.ConnectMobile4.Resource.Id.italic;
			global::Xamarin.Essentials.Resource.Id.left = global::Aldator.ConnectMobile4.Resource.Id.left;
			global::Xamarin.Essentials.Resource.Id.line1 = global::Aldator.ConnectMobile4.Resource.Id.line1;
			global::Xamarin.Essentials.Resource.Id.line3 = global::Aldator.ConnectMobile4.Resource.Id.line3;
			global::Xamarin.Essentials.Resource.Id.none = global::Aldator.ConnectMobile4.Resource.Id.none;
			global::Xamarin.Essentials.Resource.Id.normal = global::Aldator.ConnectMobile4.Resource.Id.normal;
			global::Xamarin.Essentials.Resource.Id.notification_background = global::Aldator.ConnectMobile4.Resource.Id.notification_background;
			global::Xamarin.Essentials.Resource.Id.notification_main_column = global::Aldator.ConnectMobile4.Resource.Id.notification_main_column;
			global::Xamarin.Essentials.Resource.Id.notification_main_column_container = global::Aldator.ConnectMobile4.Resource.Id.notification_main_column_container;
			global::Xamarin.Essentials.Resource.Id.right = global::Aldator.ConnectMobile4.Resource.Id.right;
			global::Xamarin.Essentials.Resource.Id.right_icon = global::Aldator.ConnectMobile4.Resource.Id.right_icon;
			global::Xamarin.Essentials.Resource.Id.right_side = global::Aldator.ConnectMobile4.Resource.Id.right_side;
			global::Xamarin.Essentials.Resource.Id.start = global::Aldator.ConnectMobile4.Resource.Id.start;
			global::Xamarin.Essentials.Resource.Id.tag_transition_group = global::Aldator.ConnectMobile4.Resource.Id.tag_transition_group;
			global::Xamarin.Essentials.Resource.Id.tag_unhandled_key_event_manager = global::Aldator.ConnectMobile4.Resource.Id.tag_unhandled_key_event_manager;
			global::Xamarin.Essentials.Resource.Id.tag_unhandled_key_listeners = global::Aldator.ConnectMobile4.Resource.Id.tag_unhandled_key_listeners;
			global::Xamarin.Essentials.Resource.Id.text = global::Aldator.ConnectMobile4.Resource.Id.text;
			global::Xamarin.Essentials.Resource.Id.text2 = global::Aldator.ConnectMobile4.Resource.Id.text2;
			global::Xamarin.Essentials.Resource.Id.time = global::Aldator.ConnectMobile4.Resource.Id.time;
			global::Xamarin.Essentials.Resource.Id.title = global::Aldator.ConnectMobile4.Resource.Id.title;
			global::Xamarin.Essentials.Resource.Id.top = global::Aldator.ConnectMobile4.Resource.Id.top;
			global::Xamarin.Essentials.Resource.Integer.status_bar_notification_info_maxnum = global::Aldator.ConnectMobile4.Resource.Integer.status_bar_notification_info_maxnum;
			global::Xamarin.Essentials.Resource.Layout.browser_actions_context_menu_page = global::Aldator.ConnectMobile4.Resource.Layout.browser_actions_context_menu_page;
			global::Xamarin.Essentials.Resource.Layout.browser_actions_context_menu_row = global::Aldator.ConnectMobile4.Resource.Layout.browser_actions_context_menu_row;
			global::Xamarin.Essentials.Resource.Layout.notification_action = global::Aldator.ConnectMobile4.Resource.Layout.notification_action;
			global::Xamarin.Essentials.Resource.Layout.notification_action_tombstone = global::Aldator.ConnectMobile4.Resource.Layout.notification_action_tombstone;
			global::Xamarin.Essentials.Resource.Layout.notification_template_custom_big = global::Aldator.ConnectMobile4.Resource.Layout.notification_template_custom_big;
			global::Xamarin.Essentials.Resource.Layout.notification_template_icon_group = global::Aldator.ConnectMobile4.Resource.Layout.notification_template_icon_group;
			global::Xamarin.Essentials.Resource.Layout.notification_template_part_chronometer = global::Aldator.ConnectMobile4.Resource.Layout.notification_template_part_chronometer;
			global::Xamarin.Essentials.Resource.Layout.notification_template_part_time = global::Aldator.ConnectMobile4.Resource.Layout.notification_template_part_time;
			global::Xamarin.Essentials.Resource.String.status_bar_notification_info_overflow = global::Aldator.ConnectMobile4.Resource.String.status_bar_notification_info_overflow;
			global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification = global::Aldator.ConnectMobile4.Resource.Style.TextAppearance_Compat_Notification;
			global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification_Info = global::Aldator.ConnectMobile4.Resource.Style.TextAppearance_Compat_Notification_Info;
			global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification_Line2 = global::Aldator.ConnectMobile4.Resource.Style.TextAppearance_Compat_Notification_Line2;
			global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification_Time = global::Aldator.ConnectMobile4.Resource.Style.TextAppearance_Compat_Notification_Time;
			global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification_Title = global::Aldator.ConnectMobile4.Resource.Style.TextAppearance_Compat_Notification_Title;
			global::Xamarin.Essentials.Resource.Style.Widget_Compat_NotificationActionContainer = global::Aldator.ConnectMobile4.Resource.Style.Widget_Compat_NotificationActionContainer;
			global::Xamarin.Essentials.Resource.Style.Widget_Compat_NotificationActionText = global::Aldator.ConnectMobile4.Resource.Style.Widget_Compat_NotificationActionText;
			global::Xamarin.Essentials.Resource.Style.Widget_Support_CoordinatorLayout = global::Aldator.ConnectMobile4.Resource.Style.Widget_Support_CoordinatorLayout;
			global::Xamarin.Essentials.Resource.Xml.xamarin_essentials_fileprovider_file_paths = global::Aldator.ConnectMobile4.Resource.Xml.xamarin_essentials_fileprovider_file_paths;
			global::Xamarin.Essentials.Resource.Styleable.ColorStateListItem = global::Aldator.ConnectMobile4.Resource.Styleable.ColorStateListItem;
			global::Xamarin.Essentials.Resource.Styleable.ColorStateListItem_alpha = global::Aldator.ConnectMobile4.Resource.Styleable.ColorStateListItem_alpha;
			global::Xamarin.Essentials.Resource.Styleable.ColorStateListItem_android_alpha = global::Aldator.ConnectMobile4.Resource.Styleable.ColorStateListItem_android_alpha;
			global::Xamarin.Essentials.Resource.Styleable.ColorStateListItem_android_color = global::Aldator.ConnectMobile4.Resource.Styleable.ColorStateListItem_android_color;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_keylines = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_keylines;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_statusBarBackground = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_statusBarBackground;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_Layout = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_Layout;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_Layout_android_layout_gravity = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_Layout_android_layout_gravity;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_Layout_layout_anchor = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_Layout_layout_anchor;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_Layout_layout_anchorGravity = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_Layout_layout_anchorGravity;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_Layout_layout_behavior = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_Layout_layout_behavior;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_Layout_layout_dodgeInsetEdges = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_Layout_layout_dodgeInsetEdges;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_Layout_layout_insetEdge = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_Layout_layout_insetEdge;
			global::Xamarin.Essentials.Resource.Styleable.CoordinatorLayout_Layout_layout_keyline = global::Aldator.ConnectMobile4.Resource.Styleable.CoordinatorLayout_Layout_layout_keyline;
			global::Xamarin.Essentials.Resource.Styleable.FontFamily = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamily;
			global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderAuthority = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamily_fontProviderAuthority;
			global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderCerts = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamily_fontProviderCerts;
			global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderFetchStrategy = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamily_fontProviderFetchStrategy;
			global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderFetchTimeout = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamily_fontProviderFetchTimeout;
			global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderPackage = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamily_fontProviderPackage;
			global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderQuery = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamily_fontProviderQuery;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_android_font = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_android_font;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_android_fontStyle = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_android_fontStyle;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_android_fontVariationSettings = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_android_fontVariationSettings;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_android_fontWeight = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_android_fontWeight;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_android_ttcIndex = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_android_ttcIndex;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_font = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_font;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_fontStyle = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_fontStyle;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_fontVariationSettings = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_fontVariationSettings;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_fontWeight = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_fontWeight;
			global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_ttcIndex = global::Aldator.ConnectMobile4.Resource.Styleable.FontFamilyFont_ttcIndex;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_centerColor = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_centerColor;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_centerX = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_centerX;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_centerY = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_centerY;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_endColor = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_endColor;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_endX = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_endX;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_endY = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_endY;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_gradientRadius = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_gradientRadius;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_startColor = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_startColor;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_startX = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_startX;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_startY = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_startY;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_tileMode = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_tileMode;
			global::Xamarin.Essentials.Resource.Styleable.GradientColor_android_type = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColor_android_type;
			global::Xamarin.Essentials.Resource.Styleable.GradientColorItem = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColorItem;
			global::Xamarin.Essentials.Resource.Styleable.GradientColorItem_android_color = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColorItem_android_color;
			global::Xamarin.Essentials.Resource.Styleable.GradientColorItem_android_offset = global::Aldator.ConnectMobile4.Resource.Styleable.GradientColorItem_android_offset;
		}
		
		public class Attribute {
			
			public const int alpha = 2130772006;
			
			public const int ambientEnabled = 2130771984;
			
			public const int buttonSize = 2130771994;
			
			public const int cameraBearing = 2130771969;
			
			public const int cameraMaxZoomPreference = 2130771986;
			
			public const int cameraMinZoomPreference = 2130771985;
			
			public const int cameraTargetLat = 2130771970;
			
			public const int cameraTargetLng = 2130771971;
			
			public const int cameraTilt = 2130771972;
			
			public const int cameraZoom = 2130771973;
			
			public const int circleCrop = 2130771993;
			
			public const int colorScheme = 2130771995;
			
			public const int coordinatorLayoutStyle = 2130771997;
			
			public const int font = 2130772014;
			
			public const int fontProviderAuthority = 2130772007;
			
			public const int fontProviderCerts = 2130772010;
			
			public const int fontProviderFetchStrategy = 2130772011;
			
			public const int fontProviderFetchTimeout = 2130772012;
			
			public const int fontProviderPackage = 2130772008;
			
			public const int fontProviderQuery = 2130772009;
			
			public const int fontStyle = 2130772013;
			
			public const int fontVariationSettings = 2130772016;
			
			public const int fontWeight = 2130772015;
			
			public const int imageAspectRatio = 2130771992;
			
			public const int imageAspectRatioAdjust = 2130771991;
			
			public const int keylines = 2130771998;
			
			public const int latLngBoundsNorthEastLatitude = 2130771989;
			
			public const int latLngBoundsNorthEastLongitude = 2130771990;
			
			public const int latLngBoundsSouthWestLatitude = 2130771987;
			
			public const int latLngBoundsSouthWestLongitude = 2130771988;
			
			public const int layout_anchor = 2130772001;
			
			public const int layout_anchorGravity = 2130772003;
			
			public const int layout_behavior = 2130772000;
			
			public const int layout_dodgeInsetEdges = 2130772005;
			
			public const int layout_insetEdge = 2130772004;
			
			public const int layout_keyline = 2130772002;
			
			public const int liteMode = 2130771974;
			
			public const int mapType = 2130771968;
			
			public const int scopeUris = 2130771996;
			
			public const int statusBarBackground = 2130771999;
			
			public const int ttcIndex = 2130772017;
			
			public const int uiCompass = 2130771975;
			
			public const int uiMapToolbar = 2130771983;
			
			public const int uiRotateGestures = 2130771976;
			
			public const int uiScrollGestures = 2130771977;
			
			public const int uiTiltGestures = 2130771978;
			
			public const int uiZoomControls = 2130771979;
			
			public const int uiZoomGestures = 2130771980;
			
			public const int useViewLifecycle = 2130771981;
			
			public const int zOrderOnTop = 2130771982;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Color {
			
			public const int black = 2131296276;
			
			public const int blue = 2131296280;
			
			public const int browser_actions_bg_grey = 2131296267;
			
			public const int browser_actions_divider_color = 2131296268;
			
			public const int browser_actions_text_color = 2131296269;
			
			public const int browser_actions_title_color = 2131296270;
			
			public const int common_google_signin_btn_text_dark = 2131296285;
			
			public const int common_google_signin_btn_text_dark_default = 2131296256;
			
			public const int common_google_signin_btn_text_dark_disabled = 2131296257;
			
			public const int common_google_signin_btn_text_dark_focused = 2131296258;
			
			public const int common_google_signin_btn_text_dark_pressed = 2131296259;
			
			public const int common_google_signin_btn_text_light = 2131296286;
			
			public const int common_google_signin_btn_text_light_default = 2131296260;
			
			public const int common_google_signin_btn_text_light_disabled = 2131296261;
			
			public const int common_google_signin_btn_text_light_focused = 2131296262;
			
			public const int common_google_signin_btn_text_light_pressed = 2131296263;
			
			public const int common_google_signin_btn_tint = 2131296287;
			
			public const int connectblue = 2131296282;
			
			public const int connectgreen = 2131296283;
			
			public const int green = 2131296279;
			
			public const int grey = 2131296277;
			
			public const int notification_action_color_filter = 2131296271;
			
			public const int notification_icon_bg_color = 2131296272;
			
			public const int notification_material_background_media_default_color = 2131296264;
			
			public const int off_white = 2131296281;
			
			public const int primary_text_default_material_dark = 2131296265;
			
			public const int red = 2131296278;
			
			public const int ripple_material_light = 2131296273;
			
			public const int secondary_text_default_material_dark = 2131296266;
			
			public const int secondary_text_default_material_light = 2131296274;
			
			public const int white = 2131296275;
			
			public const int yellow = 2131296284;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public class Dimension {
			
			public const int browser_actions_context_menu_max_width = 2131427332;
			
			public const int browser_actions_context_menu_min_padding = 2131427333;
			
			public const int compat_button_inset_horizontal_material = 2131427338;
			
			public const int compat_button_inset_vertical_material = 2131427339;
			
			public const int compat_button_padding_horizontal_material = 2131427340;
			
			public const int compat_button_padding_vertical_material = 2131427341;
			
			public const int compat_control_corner_material = 2131427342;
			
			public const int compat_notification_large_icon_max_height = 2131427343;
			
			public const int compat_notification_large_icon_max_width = 2131427344;
			
			public const int notification_action_icon_size = 2131427345;
			
			public const int notification_action_text_size = 2131427346;
			
			public const int notification_big_circle_margin = 2131427347;
			
			public const int notification_content_margin_start = 2131427335;
			
			public const int notification_large_icon_height = 2131427348;
			
			public const int notification_large_icon_width = 2131427349;
			
			public const int notification_main_column_padding_top = 2131427336;
			
			public const int notification_media_narrow_margin = 2131427337;
			
			public const int notification_right_icon_size = 2131427350;
			
			public const int notification_right_side_padding_top = 2131427334;
			
			public const int notification_small_icon_background_padding = 2131427351;
			
			public const int notification_small_icon_size_as_large = 2131427352;
			
			public const int notification_subtext_size = 2131427353;
			
			public const int notification_top_pad = 2131427354;
			
			public const int notification_top_pad_large_text = 2131427355;
			
			public const int subtitle_corner_radius = 2131427328;
			
			public const int subtitle_outline_width = 2131427329;
			
			public const int subtitle_shadow_offset = 2131427330;
			
			public const int subtitle_shadow_radius = 2131427331;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
		
		public class Drawable {
			
			public const int arrivehome = 2130837504;
			
			public const int arrivework = 2130837505;
			
			public const int arrow = 2130837506;
			
			public const int attach = 2130837507;
			
			public const int backDiary = 2130837508;
			
			public const int background = 2130837509;
			
			public const int barcode = 2130837510;
			
			public const int bordercircle = 2130837511;
			
			public const int borderrectangle = 2130837512;
			
			public const int borderrectanglebottomonly = 2130837513;
			
			public const int btn_blue = 2130837514;
			
			public const int buttonselector = 2130837515;
			
			public const int ColourDrawables = 2130837516;
			
			public const int common_full_open_on_phone = 2130837517;
			
			public const int common_google_signin_btn_icon_dark = 2130837518;
			
			public const int common_google_signin_btn_icon_dark_focused = 2130837519;
			
			public const int common_google_signin_btn_icon_dark_normal = 2130837520;
			
			public const int common_google_signin_btn_icon_dark_normal_background = 2130837521;
			
			public const int common_google_signin_btn_icon_disabled = 2130837522;
			
			public const int common_google_signin_btn_icon_light = 2130837523;
			
			public const int common_google_signin_btn_icon_light_focused = 2130837524;
			
			public const int common_google_signin_btn_icon_light_normal = 2130837525;
			
			public const int common_google_signin_btn_icon_light_normal_background = 2130837526;
			
			public const int common_google_signin_btn_text_dark = 2130837527;
			
			public const int common_google_signin_btn_text_dark_focused = 2130837528;
			
			public const int common_google_signin_btn_text_dark_normal = 2130837529;
			
			public const int common_google_signin_btn_text_dark_normal_background = 2130837530;
			
			public const int common_google_signin_btn_text_disabled = 2130837531;
			
			public const int common_google_signin_btn_text_light = 2130837532;
			
			public const int common_google_signin_btn_text_light_focused = 2130837533;
			
			public const int common_google_signin_btn_text_light_normal = 2130837534;
			
			public const int common_google_signin_btn_text_light_normal_background = 2130837535;
			
			public const int cornerclickdrawable = 2130837536;
			
			public const int cornerdisableddrawable = 2130837537;
			
			public const int cornerDrawable = 2130837538;
			
			public const int crossicon = 2130837539;
			
			public const int dailyrecord512 = 2130837540;
			
			public const int dailyRecordIcon = 2130837541;
			
			public const int Delete = 2130837542;
			
			public const int DeleteBig = 2130837543;
			
			public const int DeleteOriginal = 2130837544;
			
			public const int demo512 = 2130837545;
			
			public const int disabledbordrrectangle = 2130837546;
			
			public const int discard_camera = 2130837547;
			
			public const int documentportal = 2130837548;
			
			public const int down = 2130837549;
			
			public const int downArrow = 2130837550;
			
			public const int downloadedFile = 2130837551;
			
			public const int error = 2130837552;
			
			public const int excel = 2130837553;
			
			public const int file = 2130837554;
			
			public const int film = 2130837555;
			
			public const int flash = 2130837556;
			
			public const int flashBig = 2130837557;
			
			public const int flashOriginal = 2130837558;
			
			public const int folder = 2130837559;
			
			public const int force = 2130837560;
			
			public const int foreground = 2130837561;
			
			public const int forward = 2130837562;
			
			public const int forwardDiary = 2130837563;
			
			public const int googleg_disabled_color_18 = 2130837564;
			
			public const int googleg_standard_color_18 = 2130837565;
			
			public const int gpsIcon = 2130837566;
			
			public const int group_indicator = 2130837567;
			
			public const int hammer = 2130837568;
			
			public const int hammerBig = 2130837569;
			
			public const int hammerOriginal = 2130837570;
			
			public const int help = 2130837571;
			
			public const int jobArrived = 2130837572;
			
			public const int jobArrivedBig = 2130837573;
			
			public const int jobArrivedOriginal = 2130837574;
			
			public const int jobs512 = 2130837575;
			
			public const int keep_camera = 2130837576;
			
			public const int keyboard = 2130837577;
			
			public const int launch_screen = 2130837578;
			
			public const int leavehome = 2130837579;
			
			public const int leavework = 2130837580;
			
			public const int list_divider = 2130837581;
			
			public const int list_selector = 2130837582;
			
			public const int list_selector_pressed = 2130837583;
			
			public const int list_selector_selected = 2130837584;
			
			public const int Location512 = 2130837585;
			
			public const int Location512disabled = 2130837586;
			
			public const int @lock = 2130837587;
			
			public const int logo = 2130837588;
			
			public const int logoSmall = 2130837589;
			
			public const int logOut = 2130837590;
			
			public const int logOut512 = 2130837591;
			
			public const int message = 2130837592;
			
			public const int messageBig = 2130837593;
			
			public const int messages = 2130837594;
			
			public const int messages512 = 2130837595;
			
			public const int messages_read = 2130837596;
			
			public const int messages_unread = 2130837597;
			
			public const int microphone = 2130837598;
			
			public const int music = 2130837599;
			
			public const int my_rectangle = 2130837600;
			
			public const int nail = 2130837601;
			
			public const int nailBig = 2130837602;
			
			public const int nailOriginal = 2130837603;
			
			public const int newJob = 2130837604;
			
			public const int normal = 2130837605;
			
			public const int notification_action_background = 2130837606;
			
			public const int notification_bg = 2130837607;
			
			public const int notification_bg_low = 2130837608;
			
			public const int notification_bg_low_normal = 2130837609;
			
			public const int notification_bg_low_pressed = 2130837610;
			
			public const int notification_bg_normal = 2130837611;
			
			public const int notification_bg_normal_pressed = 2130837612;
			
			public const int notification_icon_background = 2130837613;
			
			public const int notification_template_icon_bg = 2130837678;
			
			public const int notification_template_icon_low_bg = 2130837679;
			
			public const int notification_tile_bg = 2130837614;
			
			public const int notify_panel_notification_icon_bg = 2130837615;
			
			public const int ok = 2130837616;
			
			public const int ok_camera = 2130837617;
			
			public const int OldIcon = 2130837618;
			
			public const int one_finger = 2130837619;
			
			public const int oostock = 2130837620;
			
			public const int panic512 = 2130837621;
			
			public const int panicNotification = 2130837622;
			
			public const int panicNotificationBig = 2130837623;
			
			public const int panicNotificationOriginal = 2130837624;
			
			public const int pdf = 2130837625;
			
			public const int pen = 2130837626;
			
			public const int phone = 2130837627;
			
			public const int pin = 2130837628;
			
			public const int play = 2130837629;
			
			public const int Process512 = 2130837630;
			
			public const int Process512disabled = 2130837631;
			
			public const int protection512 = 2130837632;
			
			public const int protection64 = 2130837633;
			
			public const int protectionNotifcation = 2130837634;
			
			public const int protectionNotifcationBig = 2130837635;
			
			public const int protectionNotifcationOriginal = 2130837636;
			
			public const int purplebuttonselector = 2130837637;
			
			public const int purplecornerdrawable = 2130837638;
			
			public const int radio_check = 2130837639;
			
			public const int radio_selector = 2130837640;
			
			public const int radio_uncheck = 2130837641;
			
			public const int record_red = 2130837642;
			
			public const int refresh512_ = 2130837643;
			
			public const int roundedcorner = 2130837644;
			
			public const int save = 2130837645;
			
			public const int screwdriver = 2130837646;
			
			public const int screwdriverBig = 2130837647;
			
			public const int screwdriverOriginal = 2130837648;
			
			public const int search = 2130837649;
			
			public const int stock512 = 2130837650;
			
			public const int stockavailability = 2130837651;
			
			public const int stockOrder = 2130837652;
			
			public const int stockpickup = 2130837653;
			
			public const int stockreceipt = 2130837654;
			
			public const int stockreceive = 2130837655;
			
			public const int stockreturn = 2130837656;
			
			public const int stocktake512 = 2130837657;
			
			public const int stocktakeget512 = 2130837658;
			
			public const int stocktakeget512disabled = 2130837659;
			
			public const int stockTransfer = 2130837660;
			
			public const int stockTransferPickUp = 2130837661;
			
			public const int stockunused = 2130837662;
			
			public const int stockusertransfer = 2130837663;
			
			public const int stockwriteoff = 2130837664;
			
			public const int stop = 2130837665;
			
			public const int SyncIcon = 2130837666;
			
			public const int tab_selectinfo = 2130837667;
			
			public const int tab_selector = 2130837668;
			
			public const int tab_unselectinfo = 2130837669;
			
			public const int tickicon = 2130837670;
			
			public const int touchscreen_smartphone = 2130837671;
			
			public const int travel_home_logo = 2130837672;
			
			public const int unlock = 2130837673;
			
			public const int up = 2130837674;
			
			public const int video = 2130837675;
			
			public const int word = 2130837676;
			
			public const int x_lowercase = 2130837677;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			public const int AVAILABILITY_TEXTVIEW_TAG_KEY = 2131492873;
			
			public const int JOB_TEXTVIEWITERATION_TAG_KEY = 2131492874;
			
			public const int JOB_TEXTVIEW_PERIOD_TAG_KEY = 2131492878;
			
			public const int JOB_TEXTVIEW_TAG_KEY = 2131492872;
			
			public const int MapView = 2131493177;
			
			public const int MessageGroupLinearLayout = 2131493314;
			
			public const int MessageJobLinearLayout = 2131493320;
			
			public const int MessageNewEditText = 2131493323;
			
			public const int MessageNewGroupSpinner = 2131493316;
			
			public const int MessageNewGroupTextView = 2131493315;
			
			public const int MessageNewJobSpinner = 2131493322;
			
			public const int MessageNewJobTextView = 2131493321;
			
			public const int MessageNewLinearLayout = 2131493313;
			
			public const int MessageNewToSpinner = 2131493319;
			
			public const int MessageNewToTextView = 2131493318;
			
			public const int MessageParentLinearLayout = 2131493311;
			
			public const int MessageReaderContentsTextView = 2131493292;
			
			public const int MessageReaderFromTextView = 2131493289;
			
			public const int MessageReaderHeaderLLayout = 2131493288;
			
			public const int MessageReaderJobTextView = 2131493291;
			
			public const int MessageReaderLinearLayout = 2131493287;
			
			public const int MessageReaderReplyEditText = 2131493293;
			
			public const int MessageReaderSentTextView = 2131493290;
			
			public const int MessageToLinearLayout = 2131493317;
			
			public const int NOTE_TEXTVIEW_DATETIME_TAG_KEY = 2131492876;
			
			public const int NOTE_TEXTVIEW_TAG_KEY = 2131492875;
			
			public const int PAGE_CHECKBOX_TEMPLATE_TAG = 2131492879;
			
			public const int ProcessDayList = 2131493435;
			
			public const int ProcessDayListEmpty = 2131493436;
			
			public const int SampleVideoView = 2131493458;
			
			public const int WEEK_DIARY_TEXTVIEW_DATETIME_TAG_KEY = 2131492877;
			
			public const int aLVBarcodeImageView = 2131492993;
			
			public const int aLVSearchEditText = 2131492991;
			
			public const int aLVSearchImageView = 2131492992;
			
			public const int aLVSearchLLayout = 2131492990;
			
			public const int aLVSearchRLayout = 2131492989;
			
			public const int aboutFormCompany = 2131492917;
			
			public const int aboutFormCompanyDescription = 2131492916;
			
			public const int aboutFormCompanyID = 2131492921;
			
			public const int aboutFormCompanyIDDescription = 2131492920;
			
			public const int aboutFormIconLicense = 2131492932;
			
			public const int aboutFormIconLicense2 = 2131492933;
			
			public const int aboutFormInfoLinearLayout = 2131492913;
			
			public const int aboutFormInfoScrollView = 2131492912;
			
			public const int aboutFormPort = 2131492927;
			
			public const int aboutFormPortDescription = 2131492926;
			
			public const int aboutFormPortalIconLicense = 2131492934;
			
			public const int aboutFormServer = 2131492925;
			
			public const int aboutFormServerDescription = 2131492924;
			
			public const int aboutFormServerVersion = 2131492929;
			
			public const int aboutFormServerVersionDescription = 2131492928;
			
			public const int aboutFormUserID = 2131492923;
			
			public const int aboutFormUserIDDescription = 2131492922;
			
			public const int aboutFormUserName = 2131492919;
			
			public const int aboutFormUserNameDescription = 2131492918;
			
			public const int aboutFormVersion = 2131492915;
			
			public const int aboutFormVersionDescription = 2131492914;
			
			public const int aboutLegalLinearLayout = 2131492931;
			
			public const int aboutLegalScrollView = 2131492930;
			
			public const int action0 = 2131493330;
			
			public const int action_container = 2131493327;
			
			public const int action_divider = 2131493334;
			
			public const int action_image = 2131493328;
			
			public const int action_text = 2131493329;
			
			public const int actions = 2131493344;
			
			public const int activitiesLinearLayout = 2131492936;
			
			public const int activitiesRelativeLayout = 2131492935;
			
			public const int activityAddButton = 2131492938;
			
			public const int activitySendButton = 2131492937;
			
			public const int activitylistviewlookup_descr = 2131492940;
			
			public const int activityviewitem = 2131492939;
			
			public const int adHocStockBarcodeImageView = 2131492976;
			
			public const int adHocStockBarcodeLinearLayout = 2131492974;
			
			public const int adHocStockLinearLayout = 2131492969;
			
			public const int adHocStockPaymentMethod = 2131492978;
			
			public const int adHocStockScrollView = 2131492968;
			
			public const int adHocStockSupplier = 2131492972;
			
			public const int adHocStockSupplierImageView = 2131492973;
			
			public const int adHocStockSupplierLinearLayout = 2131492971;
			
			public const int adHocStock_bOk = 2131492967;
			
			public const int adHocStock_barcode = 2131492975;
			
			public const int adHocStock_cost = 2131492979;
			
			public const int adHocStock_description = 2131492977;
			
			public const int adHocStock_parentRLayout = 2131492966;
			
			public const int adHocStock_poNumber = 2131492970;
			
			public const int adHocStockqty_bMinus = 2131492981;
			
			public const int adHocStockqty_bPlus = 2131492983;
			
			public const int adHocStockqty_buttons = 2131492980;
			
			public const int adHocStockqty_qty = 2131492982;
			
			public const int addButton = 2131493415;
			
			public const int addCustomerButtonLinearLayout = 2131493058;
			
			public const int addCustomerCompany = 2131493065;
			
			public const int addCustomerCompanyTextView = 2131493064;
			
			public const int addCustomerCountySpinner = 2131493070;
			
			public const int addCustomerCountyTextView = 2131493069;
			
			public const int addCustomerDataLinearLayout = 2131493059;
			
			public const int addCustomerEMail = 2131493073;
			
			public const int addCustomerMobile = 2131493075;
			
			public const int addCustomerName = 2131493063;
			
			public const int addCustomerNameTextView = 2131493062;
			
			public const int addCustomerPostcode = 2131493072;
			
			public const int addCustomerPostcodeTextView = 2131493071;
			
			public const int addCustomerProperty = 2131493066;
			
			public const int addCustomerScrollView = 2131493057;
			
			public const int addCustomerStreet = 2131493067;
			
			public const int addCustomerTelephone = 2131493074;
			
			public const int addCustomerTown = 2131493068;
			
			public const int addCustomer_bOk = 2131493076;
			
			public const int addNewJobCustomerDescription = 2131492956;
			
			public const int addNewJobCustomerTitle = 2131492955;
			
			public const int addNewJobDTRelativeLayout = 2131492948;
			
			public const int addNewJobDTSpinner = 2131492950;
			
			public const int addNewJobDTTextView = 2131492949;
			
			public const int addNewJobLinearLayout = 2131492944;
			
			public const int addNewJobScrollView = 2131492942;
			
			public const int addNewJobTitleTextView = 2131492941;
			
			public const int addNewJobTypeRelativeLayout = 2131492945;
			
			public const int addNewJobTypeSpinner = 2131492947;
			
			public const int addNewJobTypeTextView = 2131492946;
			
			public const int addNewJob_bOk = 2131492957;
			
			public const int addNewJob_bottomlayout = 2131492943;
			
			public const int addNewJobchooseCustomer = 2131492953;
			
			public const int addPeriodDescriptionSpinner = 2131492963;
			
			public const int addPeriodOKButton = 2131492965;
			
			public const int addPeriodRateSpinner = 2131492964;
			
			public const int addPeriodStartSpinner = 2131492958;
			
			public const int addTaskScrollView = 2131493713;
			
			public const int adjust_height = 2131492885;
			
			public const int adjust_width = 2131492886;
			
			public const int adminCodeButton = 2131492988;
			
			public const int adminCodeEditText = 2131492986;
			
			public const int adminCodeImageViewLinearLayout = 2131492987;
			
			public const int adminCodePrompt = 2131492984;
			
			public const int adminCodeTextView = 2131492985;
			
			public const int all = 2131492907;
			
			public const int alreadyHadPartRadioButton = 2131493027;
			
			public const int assetCategorySpinner = 2131493703;
			
			public const int assetDescription = 2131493706;
			
			public const int assetLocation = 2131493705;
			
			public const int assetMakeSpinner = 2131493701;
			
			public const int assetModelSpinner = 2131493702;
			
			public const int assetRetireCheckBox = 2131493707;
			
			public const int assetSubCategorySpinner = 2131493704;
			
			public const int assetSubTypeSpinner = 2131493700;
			
			public const int assetTemplateButton = 2131493696;
			
			public const int assetTypeSpinner = 2131493699;
			
			public const int assetlistviewitem = 2131492994;
			
			public const int assetlistviewlookup_descr = 2131492995;
			
			public const int assetlistviewlookup_descr2 = 2131492996;
			
			public const int assetlistviewmenu_done = 2131492997;
			
			public const int assetsActivityControlLinearLayout = 2131493698;
			
			public const int assetsActivityLinearLayout = 2131493695;
			
			public const int assetsActivityRelativeLayout = 2131493694;
			
			public const int assetsActivityScrollView = 2131493697;
			
			public const int async = 2131492908;
			
			public const int attachmentsRLayout = 2131493002;
			
			public const int attachmentsmenu_add = 2131493003;
			
			public const int attachmentsmenu_getadvanced = 2131493007;
			
			public const int attachmentsmenu_getattachments = 2131493005;
			
			public const int attachmentsmenu_getbasic = 2131493006;
			
			public const int attachmentsmenu_getcerts = 2131493008;
			
			public const int attachmentsmenu_placeholder = 2131493004;
			
			public const int auto = 2131492890;
			
			public const int betatestmenu_getGPS = 2131493010;
			
			public const int betatestmenu_resetcache = 2131493009;
			
			public const int blocking = 2131492909;
			
			public const int bottom = 2131492893;
			
			public const int bottom_buttons = 2131493715;
			
			public const int bottom_control_bar = 2131493236;
			
			public const int browser_actions_header_text = 2131493012;
			
			public const int browser_actions_menu_item_icon = 2131493014;
			
			public const int browser_actions_menu_item_text = 2131493015;
			
			public const int browser_actions_menu_items = 2131493013;
			
			public const int browser_actions_menu_view = 2131493011;
			
			public const int businessCustomer = 2131493060;
			
			public const int button1 = 2131493143;
			
			public const int button2 = 2131493144;
			
			public const int button3 = 2131493145;
			
			public const int buttonDeclineJob = 2131493780;
			
			public const int buttonLinearLayout_cparts = 2131493414;
			
			public const int buttonSygicOK = 2131493670;
			
			public const int calibrateShakingButton = 2131493017;
			
			public const int calibrateShakingTextView = 2131493016;
			
			public const int cameraSurface = 2131493185;
			
			public const int cancel_action = 2131493331;
			
			public const int cancel_bMinus = 2131493586;
			
			public const int cancel_bMinus_cParts = 2131493411;
			
			public const int cancel_bPlus = 2131493588;
			
			public const int cancel_bPlus_cParts = 2131493413;
			
			public const int cancel_buttons = 2131493585;
			
			public const int cancel_buttons_cParts = 2131493410;
			
			public const int cancel_qty = 2131493587;
			
			public const int cancel_qty_cParts = 2131493412;
			
			public const int center = 2131492894;
			
			public const int center_horizontal = 2131492895;
			
			public const int center_vertical = 2131492896;
			
			public const int checkBoxLinearLayout_chooseOrder = 2131493025;
			
			public const int checkBoxRecharge = 2131493730;
			
			public const int checkBoxTaskComplete = 2131493729;
			
			public const int chooseDaysList = 2131493022;
			
			public const int chooseDaysListEmpty = 2131493023;
			
			public const int chooseOrderTypeOKButton = 2131493030;
			
			public const int chooseOrderTypeRLayout = 2131493024;
			
			public const int chronometer = 2131493339;
			
			public const int clearAlertsButton = 2131493033;
			
			public const int clearAlertsButtonLinearLayout = 2131493032;
			
			public const int clearAlertsRelativeLayout = 2131493031;
			
			public const int clearAlertsTextView = 2131493035;
			
			public const int clearAlertsTitleTextView = 2131493034;
			
			public const int clip_horizontal = 2131492897;
			
			public const int clip_vertical = 2131492898;
			
			public const int cloudRLayout = 2131493486;
			
			public const int cloudSearchCBox = 2131493487;
			
			public const int code = 2131493717;
			
			public const int collectButton = 2131493589;
			
			public const int commonNotesSpinner = 2131493747;
			
			public const int company = 2131493578;
			
			public const int confirmButton = 2131493407;
			
			public const int containingEditText = 2131493485;
			
			public const int containingLLayout = 2131493483;
			
			public const int containingTView = 2131493484;
			
			public const int crashDumpCounterTextView = 2131493047;
			
			public const int crashDumpEditText = 2131493049;
			
			public const int crashDumpEnterPreviousDetails = 2131493050;
			
			public const int crashDumpScrollView = 2131493046;
			
			public const int crashDumpTextView = 2131493048;
			
			public const int creditCardRadioButton = 2131493029;
			
			public const int customButton = 2131493051;
			
			public const int customEditText = 2131493052;
			
			public const int customerCtrlContainer = 2131493053;
			
			public const int customerDetailsLLayout = 2131492954;
			
			public const int customerInfo = 2131493054;
			
			public const int customerLookUp_FilterEditText = 2131493078;
			
			public const int customerLookUp_SearchImg = 2131493079;
			
			public const int customerLookUp_bOk = 2131493081;
			
			public const int customerLookUp_bottom_control_bar = 2131493080;
			
			public const int customerLookUp_top_control_bar = 2131493077;
			
			public const int customerMapContainer = 2131493055;
			
			public const int customerShowMapButton = 2131493056;
			
			public const int dailyRecordDaysRelativeLayout = 2131493019;
			
			public const int dailyRecordDaysTextView = 2131493020;
			
			public const int dailyRecordDetailsOverview = 2131493082;
			
			public const int dailyRecordDetailsOverviewLinearLayout = 2131493083;
			
			public const int dailyRecordDetailsTimes = 2131493087;
			
			public const int dailyRecordDetailsTimesLinearLayout = 2131493088;
			
			public const int dailyRecordEntered = 2131493434;
			
			public const int dailyRecordEventsRelativeLayout = 2131493098;
			
			public const int dailyRecordProcessDayLinearLayout = 2131493430;
			
			public const int dailyRecordProcessDayMinusButton = 2131493432;
			
			public const int dailyRecordProcessDayPlusButton = 2131493431;
			
			public const int dailyRecordProcessDayRelativeLayout = 2131493429;
			
			public const int dailyRecordRecorded = 2131493433;
			
			public const int dailyrecordprocessdaymmenu_add = 2131493097;
			
			public const int dailyrecordprocessdaymmenu_ok = 2131493096;
			
			public const int dark = 2131492891;
			
			public const int dateEditText = 2131493471;
			
			public const int dateLLayout = 2131493469;
			
			public const int dateRelativeLayout = 2131493108;
			
			public const int dateTV = 2131493470;
			
			public const int dateTextView = 2131493111;
			
			public const int demoButton = 2131493575;
			
			public const int depotSpinner = 2131493106;
			
			public const int depotTransferBottomLinearLayout = 2131493100;
			
			public const int depotTransferButton = 2131493101;
			
			public const int depotTransferCheckBox = 2131493105;
			
			public const int depotTransferDetails = 2131493104;
			
			public const int depotTransferItemDetails = 2131493103;
			
			public const int depotTransferRelativeLayout = 2131493099;
			
			public const int depotTransferTopLinearLayout = 2131493102;
			
			public const int descr2 = 2131493213;
			
			public const int descr3 = 2131493214;
			
			public const int diaryDaddyLinearLayout = 2131493113;
			
			public const int diaryScrollView = 2131493112;
			
			public const int diaryUberDaddyLinearLayout = 2131493107;
			
			public const int diaryWeekLinearLayout = 2131493130;
			
			public const int diarymenuitems_booktime = 2131493127;
			
			public const int diarymenuitems_displayweekends = 2131493129;
			
			public const int diarymenuitems_gotocurrentjob = 2131493116;
			
			public const int diarymenuitems_gotoearliestjob = 2131493117;
			
			public const int diarymenuitems_newactivity = 2131493123;
			
			public const int diarymenuitems_newjob = 2131493122;
			
			public const int diarymenuitems_newoptions = 2131493121;
			
			public const int diarymenuitems_recordbreak = 2131493124;
			
			public const int diarymenuitems_sync = 2131493118;
			
			public const int diarymenuitems_travelhome = 2131493128;
			
			public const int diarymenuitems_weekview = 2131493119;
			
			public const int diarymenuitems_zoomin = 2131493125;
			
			public const int diarymenuitems_zoomout = 2131493126;
			
			public const int diarytmenuitems_escalation = 2131493120;
			
			public const int diaryweekmenuitems_booktime = 2131493140;
			
			public const int diaryweekmenuitems_dayview = 2131493134;
			
			public const int diaryweekmenuitems_displayweekends = 2131493142;
			
			public const int diaryweekmenuitems_gotocurrentjob = 2131493131;
			
			public const int diaryweekmenuitems_gotoearliestjob = 2131493132;
			
			public const int diaryweekmenuitems_newactivity = 2131493138;
			
			public const int diaryweekmenuitems_newjob = 2131493137;
			
			public const int diaryweekmenuitems_newoptions = 2131493136;
			
			public const int diaryweekmenuitems_sync = 2131493133;
			
			public const int diaryweekmenuitems_travelhome = 2131493141;
			
			public const int diaryweektmenuitems_escalation = 2131493135;
			
			public const int diaryweektmenuitems_recordbreak = 2131493139;
			
			public const int doneqty_bMinus = 2131493725;
			
			public const int doneqty_bPlus = 2131493727;
			
			public const int doneqty_buttons = 2131493724;
			
			public const int doneqty_qty = 2131493726;
			
			public const int dozeButton = 2131493146;
			
			public const int drDetailsEnteredTime = 2131493092;
			
			public const int drDetailsJobDetails = 2131493085;
			
			public const int drDetailsLabourRate = 2131493093;
			
			public const int drDetailsRecordedTime = 2131493091;
			
			public const int drDetailsStartMileage = 2131493094;
			
			public const int drDetailsStartTime = 2131493089;
			
			public const int drDetailsStopMileage = 2131493095;
			
			public const int drDetailsStopTime = 2131493090;
			
			public const int drDetailsUserAdded = 2131493086;
			
			public const int drDetailsWork = 2131493084;
			
			public const int durationLLayout = 2131493466;
			
			public const int durationSpinner = 2131493468;
			
			public const int durationTV = 2131493467;
			
			public const int editText_Notes = 2131493731;
			
			public const int end = 2131492899;
			
			public const int end_padder = 2131493346;
			
			public const int enteraddress = 2131493665;
			
			public const int eventLogDateSpinner = 2131493152;
			
			public const int eventLogDateTextView = 2131493151;
			
			public const int eventLogTypeSpinner = 2131493155;
			
			public const int eventLogTypeTextView = 2131493154;
			
			public const int eventlogtop_control_bar = 2131493149;
			
			public const int eventlogtop_datefilter = 2131493150;
			
			public const int eventlogtop_mainlayout = 2131493148;
			
			public const int eventlogtop_typefilter = 2131493153;
			
			public const int eventsRelativeLayout = 2131493115;
			
			public const int extraTravelEventButton = 2131493159;
			
			public const int extraTravelEventLinearLayout = 2131493157;
			
			public const int extraTravelEventSpinner = 2131493158;
			
			public const int feedback = 2131493569;
			
			public const int fill = 2131492900;
			
			public const int fill_horizontal = 2131492901;
			
			public const int fill_vertical = 2131492902;
			
			public const int forever = 2131492910;
			
			public const int fromImageView = 2131493482;
			
			public const int fromLLayout = 2131493479;
			
			public const int fromSpinner = 2131493481;
			
			public const int fromTView = 2131493480;
			
			public const int getSigneeNameButtonsLinearLayout = 2131493516;
			
			public const int getSigneeNameLinearLayout = 2131493510;
			
			public const int getattachments_globalfiles = 2131493162;
			
			public const int getattachments_llayout = 2131493161;
			
			public const int getattachments_nojobsllayout = 2131493163;
			
			public const int getattachments_nojobsposttextview = 2131493166;
			
			public const int getattachments_nojobsspinner = 2131493165;
			
			public const int getattachments_nojobstextview = 2131493164;
			
			public const int getattachments_okbutton = 2131493160;
			
			public const int getattachments_pdfradiobutton = 2131493169;
			
			public const int getattachments_photosradiobutton = 2131493167;
			
			public const int getattachments_sketchesradiobutton = 2131493168;
			
			public const int getcertcancelbutton = 2131493172;
			
			public const int getcerttextview = 2131493171;
			
			public const int gisMapMenu_gotocentre = 2131493178;
			
			public const int gisMapMenu_gotocurrentlocation = 2131493179;
			
			public const int gisMapMenu_layers = 2131493180;
			
			public const int gisMenuButton = 2131493184;
			
			public const int gisfileicon = 2131493176;
			
			public const int gisfiletextview = 2131493175;
			
			public const int gismenuInfoTextView = 2131493182;
			
			public const int gismenu_bottom_control_bar = 2131493183;
			
			public const int gismenu_top_control_bar = 2131493181;
			
			public const int gridLVLayout = 2131493042;
			
			public const int gridLVPaginationRelativeLayout = 2131493037;
			
			public const int gridLVPaginationTV = 2131493040;
			
			public const int gridLVScrollView = 2131493041;
			
			public const int gridLVTotalsLLayout = 2131493036;
			
			public const int gridLayout = 2131493772;
			
			public const int handHeldJobsScreenIconRelativeLayout = 2131493193;
			
			public const int handHeldJobsScreenRelativeLayout = 2131493191;
			
			public const int handHeldJobsScreenScrollView = 2131493192;
			
			public const int houseNoEditText = 2131493669;
			
			public const int houseNoTextView = 2131493668;
			
			public const int hybrid = 2131492880;
			
			public const int icon = 2131493341;
			
			public const int icon_group = 2131493345;
			
			public const int icon_only = 2131492887;
			
			public const int id = 2131493215;
			
			public const int idleSettingsBatteryLevelSpinner = 2131493204;
			
			public const int idleSettingsBatteryLevelTextView = 2131493203;
			
			public const int idleSettingsEndCheckIdleStateSpinner = 2131493206;
			
			public const int idleSettingsEndCheckIdleStateTextView = 2131493205;
			
			public const int idleSettingsIdleDurationSpinner = 2131493210;
			
			public const int idleSettingsIdleDurationTextView = 2131493209;
			
			public const int idleSettingsLinearLayout = 2131493202;
			
			public const int idleSettingsOKButton = 2131493211;
			
			public const int idleSettingsScrollView = 2131493201;
			
			public const int idleSettingsStartCheckIdleStateSpinner = 2131493208;
			
			public const int idleSettingsStartCheckIdleStateTextView = 2131493207;
			
			public const int imageItem = 2131492999;
			
			public const int info = 2131493340;
			
			public const int italic = 2131492911;
			
			public const int jobDescriptionEditText = 2131492952;
			
			public const int jobDescriptionLLayout = 2131492951;
			
			public const int jobMenuTasksCallCustomer_home = 2131493254;
			
			public const int jobMenuTasksCallCustomer_mobile = 2131493255;
			
			public const int jobMenuTasksCallCustomer_work = 2131493256;
			
			public const int jobedittasksmenu_changetask = 2131493147;
			
			public const int joblistmenuitems_gotocurrentjob = 2131493216;
			
			public const int joblistmenuitems_gotoearliestjob = 2131493217;
			
			public const int joblistmenuitems_modeday = 2131493219;
			
			public const int joblistmenuitems_modeweek = 2131493220;
			
			public const int joblistmenuitems_newactivity = 2131493223;
			
			public const int joblistmenuitems_newjob = 2131493222;
			
			public const int joblistmenuitems_newoptions = 2131493221;
			
			public const int joblistmenuitems_recordbreak = 2131493224;
			
			public const int joblistmenuitems_sync = 2131493218;
			
			public const int joblistmenuitems_travelhome = 2131493225;
			
			public const int jobmenu_map = 2131493239;
			
			public const int jobmenu_more = 2131493242;
			
			public const int jobmenu_parts = 2131493241;
			
			public const int jobmenu_revert = 2131493240;
			
			public const int jobmenu_save = 2131493238;
			
			public const int jobmenu_tasks = 2131493237;
			
			public const int jobmenutasks_callcustomer = 2131493253;
			
			public const int jobmenutasks_clearcurrentjob = 2131493244;
			
			public const int jobmenutasks_decline = 2131493247;
			
			public const int jobmenutasks_documentportal = 2131493251;
			
			public const int jobmenutasks_load = 2131493243;
			
			public const int jobmenutasks_message = 2131493246;
			
			public const int jobmenutasks_orderparts = 2131493245;
			
			public const int jobmenutasks_print = 2131493248;
			
			public const int jobmenutasks_recordbreak = 2131493250;
			
			public const int jobmenutasks_reschedule = 2131493252;
			
			public const int jobmenutasks_synchronise = 2131493249;
			
			public const int jobschedulinglistviewitem_descr = 2131493234;
			
			public const int jobtasks_available = 2131493259;
			
			public const int jobtasks_bottom_control_bar = 2131493257;
			
			public const int jobtasks_claimed = 2131493260;
			
			public const int jobtasks_description_header = 2131493264;
			
			public const int jobtasks_dsp_display_bar = 2131493258;
			
			public const int jobtasks_iscompleted_header = 2131493265;
			
			public const int jobtasks_rechargevalue = 2131493261;
			
			public const int jobtasks_top_control_bar = 2131493263;
			
			public const int jobtasks_toptop_control_bar = 2131493262;
			
			public const int jobtasksmenu_add = 2131493267;
			
			public const int jobtasksmenu_done = 2131493266;
			
			public const int jobtemplateformmenu_commandbutton = 2131493268;
			
			public const int jsJobDurationSpinner = 2131493229;
			
			public const int jsJobDurationTextView = 2131493228;
			
			public const int js_bOk = 2131493233;
			
			public const int jsbottom_control_bar = 2131493232;
			
			public const int jsnoWeeksSpinner = 2131493231;
			
			public const int jsnoWeeksTextView = 2131493230;
			
			public const int jsrelativeLayout = 2131493226;
			
			public const int jstop_control_bar = 2131493227;
			
			public const int left = 2131492903;
			
			public const int light = 2131492892;
			
			public const int line1 = 2131492864;
			
			public const int line3 = 2131492865;
			
			public const int lockScreenLogo = 2131493272;
			
			public const int logOutReason = 2131493571;
			
			public const int loggingInOKButton = 2131493277;
			
			public const int loggingInSpinner = 2131493276;
			
			public const int loggingInlogo = 2131493275;
			
			public const int loggingOutCancelButton = 2131493280;
			
			public const int loggingOutOKButton = 2131493279;
			
			public const int loggingOutlogo = 2131493278;
			
			public const int loginButton = 2131493572;
			
			public const int loginImageViewLinearLayout = 2131493570;
			
			public const int logo = 2131493566;
			
			public const int lookUpCtrlsLinearLayout = 2131493187;
			
			public const int lookUpParentLinearLayout = 2131493186;
			
			public const int lookUpResultsLinearLayout = 2131493190;
			
			public const int lookupedittext = 2131493188;
			
			public const int lookupokbutton = 2131493189;
			
			public const int main_surface = 2131493664;
			
			public const int mapContainer = 2131493285;
			
			public const int mapSearch_EditText = 2131493283;
			
			public const int mapSearch_SearchImg = 2131493284;
			
			public const int mapSearch_lLayout = 2131493281;
			
			public const int mapSearch_top_control_bar = 2131493282;
			
			public const int media_actions = 2131493333;
			
			public const int messageNewScrollView = 2131493312;
			
			public const int messageReaderMenu_delete = 2131493294;
			
			public const int messageReaderMenu_forward = 2131493296;
			
			public const int messageReaderMenu_send = 2131493295;
			
			public const int messageReaderScrollView = 2131493286;
			
			public const int messagesListMenu_new = 2131493299;
			
			public const int messagesListMenu_search = 2131493301;
			
			public const int messagesListMenu_sync = 2131493300;
			
			public const int messages_list_bottom_control_bar = 2131493298;
			
			public const int messages_list_top_control_bar = 2131493297;
			
			public const int mileageLinearLayout = 2131493303;
			
			public const int mileageMileageEditText = 2131493309;
			
			public const int mileageMileageTextView = 2131493308;
			
			public const int mileageOKButton = 2131493310;
			
			public const int mileageReasonSpinner = 2131493305;
			
			public const int mileageReasonTextView = 2131493304;
			
			public const int mileageRelativeLayout = 2131493302;
			
			public const int mileageVehicleEditText = 2131493307;
			
			public const int mileageVehicleTextView = 2131493306;
			
			public const int msgSearchImageView = 2131493488;
			
			public const int newMessageMenu_readreceipt = 2131493325;
			
			public const int newMessageMenu_replyrequested = 2131493326;
			
			public const int newMessageMenu_send = 2131493324;
			
			public const int nextDayImageView = 2131493110;
			
			public const int nextPageImageView = 2131493039;
			
			public const int noSigBackButton = 2131493504;
			
			public const int noSigReasonButtonsLinearLayout = 2131493515;
			
			public const int noSigReasonLayout = 2131493503;
			
			public const int noSigReasonNextButton = 2131493505;
			
			public const int noSigReasonSpinner = 2131493506;
			
			public const int none = 2131492881;
			
			public const int normal = 2131492882;
			
			public const int notification_background = 2131493343;
			
			public const int notification_main_column = 2131493336;
			
			public const int notification_main_column_container = 2131493335;
			
			public const int okImageView = 2131493021;
			
			public const int okmenu_ok = 2131493347;
			
			public const int ooPartsMisusSpinner = 2131493658;
			
			public const int ooPartsMisuseAbuseNBtn = 2131493659;
			
			public const int ooPartsMisuseAbuseYBtn = 2131493660;
			
			public const int ooPartsUsedForResourceEditText = 2131493661;
			
			public const int ooStockDetailsPopUpTitleTextView = 2131493652;
			
			public const int ooUsersWithItemActivityLinearLayout = 2131493385;
			
			public const int ooconfirmationBreakdownsActivityLinearLayout = 2131493349;
			
			public const int ooconfirmationBreakdownsActivityRelativeLayout = 2131493348;
			
			public const int ooconfirmationBreakdownsActivitymaxQtyTextView = 2131493350;
			
			public const int ooconfirmationsActivityRelativeLayout = 2131493355;
			
			public const int oopartsActivitymaxQtyTextView = 2131493653;
			
			public const int oorUsersWithItemActivityTextView = 2131493386;
			
			public const int ooreturnsActivityLinearLayout = 2131493370;
			
			public const int ooreturnsActivityRelativeLayout = 2131493369;
			
			public const int ooreturnsActivityconfirmQtyButton = 2131493376;
			
			public const int ooreturnsActivitymaxQtyTextView = 2131493371;
			
			public const int oostockDonateBottomLinearLayout = 2131493362;
			
			public const int oostockDonateChooseUserSpinner = 2131493361;
			
			public const int oostockDonateChooseUserTextView = 2131493360;
			
			public const int oostockDonateGetItemButton = 2131493358;
			
			public const int oostockDonateItemTextView = 2131493359;
			
			public const int oostockDonateOKButton = 2131493363;
			
			public const int oostockDonateRelativeLayout = 2131493356;
			
			public const int oostockDonateTopLinearLayout = 2131493357;
			
			public const int oostockReceiveBottomLinearLayout = 2131493367;
			
			public const int oostockReceiveOKButton = 2131493368;
			
			public const int oostockReceiveRelativeLayout = 2131493364;
			
			public const int oostockReceiveTextView = 2131493366;
			
			public const int oostockReceiveTopLinearLayout = 2131493365;
			
			public const int oostockTransferBottomLinearLayout = 2131493383;
			
			public const int oostockTransferChooseUserSpinner = 2131493382;
			
			public const int oostockTransferChooseUserTextView = 2131493381;
			
			public const int oostockTransferGetItemButton = 2131493379;
			
			public const int oostockTransferItemTextView = 2131493380;
			
			public const int oostockTransferOKButton = 2131493384;
			
			public const int oostockTransferRelativeLayout = 2131493377;
			
			public const int oostockTransferTopLinearLayout = 2131493378;
			
			public const int orderTypeRadioGroup = 2131493026;
			
			public const int panicButton = 2131493391;
			
			public const int panicTextView = 2131493390;
			
			public const int paniclogo = 2131493389;
			
			public const int paniclogoLLayout = 2131493388;
			
			public const int partLookupSearchImg = 2131493402;
			
			public const int partQty_qty = 2131493592;
			
			public const int partcollectionlistviewitem_descr = 2131493394;
			
			public const int partcollectionlistviewitem_jobdata = 2131493396;
			
			public const int partcollectionlistviewitem_jobdatalinlayout = 2131493395;
			
			public const int partcollectionlistviewitem_linlayout = 2131493392;
			
			public const int partcollectionlistviewitem_orderno = 2131493393;
			
			public const int partcollectionlistviewitem_qtysdata = 2131493398;
			
			public const int partcollectionlistviewitem_qtyslinlayout = 2131493397;
			
			public const int partsActivityLinearLayout = 2131493409;
			
			public const int partsActivityMenu_new = 2131493416;
			
			public const int partsActivityRelativeLayout = 2131493408;
			
			public const int partsLookUpBottomLinearLayout = 2131493405;
			
			public const int partsLookUpFilterEditText = 2131493401;
			
			public const int partsLookUpManufacturerFilter = 2131493404;
			
			public const int partsLookUpRelativeLayout = 2131493399;
			
			public const int partsLookUpTopLinearLayout = 2131493400;
			
			public const int partsManuLinearLayout = 2131493403;
			
			public const int partsTransferBottomLinearLayout = 2131493647;
			
			public const int partsTransferButton = 2131493649;
			
			public const int partsTransferTextView = 2131493648;
			
			public const int pleaseEnterSignatoryEditText = 2131493513;
			
			public const int pleaseEnterSignatorySuggestedName1 = 2131493511;
			
			public const int pleaseEnterSignatorySuggestedName2 = 2131493512;
			
			public const int popupButton = 2131493269;
			
			public const int popupLinearLayout = 2131493271;
			
			public const int popupRelativeLayout = 2131493170;
			
			public const int popupScrollView = 2131493270;
			
			public const int popupedittext = 2131493533;
			
			public const int popupokbutton = 2131493534;
			
			public const int port = 2131493582;
			
			public const int portalDirectoryLayout = 2131493419;
			
			public const int portalDirectoryScrollView = 2131493418;
			
			public const int portalDirectoryTopLayout = 2131493417;
			
			public const int portalSearchFilterEditText = 2131493427;
			
			public const int portalSearchRelativeLayout = 2131493425;
			
			public const int portalSearchSearchImg = 2131493428;
			
			public const int portalSearchTopLinearLayout = 2131493426;
			
			public const int portaldatamenu_checkforupdates = 2131493421;
			
			public const int portaldatamenu_deleteallfiles = 2131493423;
			
			public const int portaldatamenu_reset = 2131493422;
			
			public const int portaldatamenu_sdcard = 2131493424;
			
			public const int portaldatamenu_search = 2131493420;
			
			public const int postcodeEditText = 2131493667;
			
			public const int postcodeTextView = 2131493666;
			
			public const int prevDayImageView = 2131493109;
			
			public const int prevPageImageView = 2131493038;
			
			public const int protectionOKButton = 2131493440;
			
			public const int protectionOKRelativeLayout = 2131493387;
			
			public const int protectionOKTextView = 2131493439;
			
			public const int protectionOKlogo = 2131493438;
			
			public const int protectionOKlogoLLayout = 2131493437;
			
			public const int protectionOptionsButtonsRelativeLayout = 2131493445;
			
			public const int protectionOptionsRelativeLayout = 2131493441;
			
			public const int protectionOptionslogo = 2131493443;
			
			public const int protectionOptionslogoLLayout = 2131493442;
			
			public const int protectionStatusTextView = 2131493444;
			
			public const int protectionStopButton = 2131493450;
			
			public const int protectionStopCancelButton = 2131493451;
			
			public const int protectionStopRelativeLayout = 2131493446;
			
			public const int protectionStopTextView = 2131493449;
			
			public const int protectionStoplogo = 2131493448;
			
			public const int protectionStoplogoLLayout = 2131493447;
			
			public const int qty_bMinus = 2131492960;
			
			public const int qty_bMinus_ooParts = 2131493655;
			
			public const int qty_bMinus_ooconfirmationBreakdowns = 2131493352;
			
			public const int qty_bMinus_ooreturns = 2131493373;
			
			public const int qty_bPlus = 2131492962;
			
			public const int qty_bPlus_ooParts = 2131493657;
			
			public const int qty_bPlus_ooconfirmationBreakdowns = 2131493354;
			
			public const int qty_bPlus_ooreturns = 2131493375;
			
			public const int qty_buttons = 2131492959;
			
			public const int qty_buttons_ooParts = 2131493654;
			
			public const int qty_buttons_ooconfirmationBreakdowns = 2131493351;
			
			public const int qty_buttons_ooreturns = 2131493372;
			
			public const int qty_ooParts = 2131493656;
			
			public const int qty_ooconfirmationBreakdowns = 2131493353;
			
			public const int qty_ooreturns = 2131493374;
			
			public const int qty_qty = 2131492961;
			
			public const int recordAudioButton = 2131493453;
			
			public const int recordAudioDecisionLayout = 2131493454;
			
			public const int recordAudioDiscardButton = 2131493456;
			
			public const int recordAudioParentLayout = 2131493452;
			
			public const int recordAudioPlayButton = 2131493455;
			
			public const int recordAudioSaveButton = 2131493457;
			
			public const int recordVideoDiscardButton = 2131493462;
			
			public const int recordVideoPlayButton = 2131493461;
			
			public const int recordVideoSaveButton = 2131493463;
			
			public const int recordVideoStartButton = 2131493460;
			
			public const int ref3 = 2131493212;
			
			public const int relativeText = 2131493000;
			
			public const int requiredqty_bMinus = 2131493720;
			
			public const int requiredqty_bPlus = 2131493722;
			
			public const int requiredqty_buttons = 2131493719;
			
			public const int requiredqty_qty = 2131493721;
			
			public const int reschedulePeriodLLayout = 2131493464;
			
			public const int rescheduleperiodlv_descr = 2131493473;
			
			public const int rescheduleperiodviewitem = 2131493472;
			
			public const int resheduleperiodtitle = 2131493465;
			
			public const int residentialCustomer = 2131493061;
			
			public const int returnButton = 2131493615;
			
			public const int right = 2131492904;
			
			public const int right_icon = 2131493342;
			
			public const int right_side = 2131493337;
			
			public const int runningLateConfirmButton = 2131493477;
			
			public const int runningLateLinearLayout = 2131493474;
			
			public const int runningLateMinsLateSpinner = 2131493476;
			
			public const int runningLateReasonSpinner = 2131493475;
			
			public const int runningLateRelativeLayout = 2131493156;
			
			public const int satellite = 2131492883;
			
			public const int searchMsg_top_control_bar = 2131493478;
			
			public const int sendAllCrashDumpButton = 2131493045;
			
			public const int sendCrashDumpButton = 2131493044;
			
			public const int sendCrashDumpButtonLLayout = 2131493043;
			
			public const int server = 2131493580;
			
			public const int setUpDataLinearLayout = 2131493574;
			
			public const int setUpImageViewLinearLayout = 2131493573;
			
			public const int showNoteTextView = 2131493489;
			
			public const int signatureAdditionalDetailsView = 2131493502;
			
			public const int signatureBackButton = 2131493496;
			
			public const int signatureButtonsLinearLayout = 2131493495;
			
			public const int signatureClearButton = 2131493497;
			
			public const int signatureDataLinearLayout = 2131493500;
			
			public const int signatureLockButton = 2131493498;
			
			public const int signatureOKButton = 2131493499;
			
			public const int signatureRelativeLayout = 2131493494;
			
			public const int signature_gettimebuttonllayout = 2131493514;
			
			public const int signature_gettimenextbutton = 2131493491;
			
			public const int signature_gettimerlayout = 2131493490;
			
			public const int signature_gettimespinner = 2131493493;
			
			public const int signature_gettimetview = 2131493492;
			
			public const int signaturesRLayout = 2131493517;
			
			public const int signeeNameBackButton = 2131493508;
			
			public const int signeeNameFinishButton = 2131493509;
			
			public const int signeeNameRelativeLayout = 2131493507;
			
			public const int simpleHtmlViewerButton = 2131493519;
			
			public const int simpleHtmlViewerLinearLayout = 2131493518;
			
			public const int simpleHtmlViewerWebview = 2131493520;
			
			public const int siteHistoryButtonLLayout = 2131493525;
			
			public const int siteHistoryQueryButton = 2131493526;
			
			public const int sitehistorybutton = 2131493174;
			
			public const int sitehistorydetailsllayout = 2131493531;
			
			public const int sitehistorylistviewitemllayout = 2131493527;
			
			public const int sitehistorylvitem_line1 = 2131493529;
			
			public const int sitehistorylvitem_line2 = 2131493530;
			
			public const int sitehistorylvitem_title = 2131493528;
			
			public const int sitehistoryspinner = 2131493173;
			
			public const int sketchActivityLinearLayout = 2131493532;
			
			public const int specialOrderRadioButton = 2131493028;
			
			public const int spinnerDeclineReason = 2131493779;
			
			public const int standard = 2131492888;
			
			public const int start = 2131492905;
			
			public const int startScreenIconRelativeLayout = 2131493538;
			
			public const int startScreenRelativeLayout = 2131493535;
			
			public const int startScreenlogo = 2131493536;
			
			public const int startScreenmenuitems_about = 2131493548;
			
			public const int startScreenmenuitems_calibrateshaking = 2131493557;
			
			public const int startScreenmenuitems_googleplaylisting = 2131493556;
			
			public const int startScreenmenuitems_lockscreen = 2131493564;
			
			public const int startScreenmenuitems_newactivity = 2131493560;
			
			public const int startScreenmenuitems_newjob = 2131493559;
			
			public const int startScreenmenuitems_newoptions = 2131493558;
			
			public const int startScreenmenuitems_oldattachments = 2131493555;
			
			public const int startScreenmenuitems_recordbreak = 2131493561;
			
			public const int startScreenmenuitems_reset = 2131493539;
			
			public const int startScreenmenuitems_resetall = 2131493547;
			
			public const int startScreenmenuitems_resetcompanydatabases = 2131493545;
			
			public const int startScreenmenuitems_resetdata = 2131493544;
			
			public const int startScreenmenuitems_resetjobs = 2131493540;
			
			public const int startScreenmenuitems_resetsettings = 2131493542;
			
			public const int startScreenmenuitems_resetsysdb = 2131493543;
			
			public const int startScreenmenuitems_resettemplates = 2131493546;
			
			public const int startScreenmenuitems_sendandroidlog = 2131493553;
			
			public const int startScreenmenuitems_sendlog = 2131493552;
			
			public const int startScreenmenuitems_sendsystemdb = 2131493551;
			
			public const int startScreenmenuitems_serverstatus = 2131493550;
			
			public const int startScreenmenuitems_sync = 2131493562;
			
			public const int startScreenmenuitems_systemoptions = 2131493549;
			
			public const int startScreenmenuitems_systemstatus = 2131493554;
			
			public const int startScreenmenuitems_travelhome = 2131493563;
			
			public const int startScreenmenuitems_verifyjobs = 2131493541;
			
			public const int startScreenmenuitems_vieweventslog = 2131493565;
			
			public const int startScrollView = 2131493537;
			
			public const int status_bar_latest_event_content = 2131493332;
			
			public const int stockAvailableToCollectLinearLayout = 2131493584;
			
			public const int stockAvailableToCollectOKButton = 2131493594;
			
			public const int stockAvailableToCollectRelativeLayout = 2131493583;
			
			public const int stockBeingCollectedGRNEditText = 2131493593;
			
			public const int stockBeingCollectedLinearLayout = 2131493591;
			
			public const int stockBeingCollectedRelativeLayout = 2131493590;
			
			public const int stockNotUsedKeepButtonsLLayout = 2131493597;
			
			public const int stockNotUsedKeepEditText = 2131493600;
			
			public const int stockNotUsedKeepMinusButton = 2131493598;
			
			public const int stockNotUsedKeepPlusButton = 2131493599;
			
			public const int stockNotUsedLinearLayout = 2131493596;
			
			public const int stockNotUsedRelativeLayout = 2131493595;
			
			public const int stockNotUsedReturnButtonsLLayout = 2131493605;
			
			public const int stockNotUsedReturnEditText = 2131493608;
			
			public const int stockNotUsedReturnMinusButton = 2131493606;
			
			public const int stockNotUsedReturnPlusButton = 2131493607;
			
			public const int stockNotUsedScrapButtonsLLayout = 2131493601;
			
			public const int stockNotUsedScrapEditText = 2131493604;
			
			public const int stockNotUsedScrapMinusButton = 2131493602;
			
			public const int stockNotUsedScrapPlusButton = 2131493603;
			
			public const int stockOptionsScreenRelativeLayout = 2131493609;
			
			public const int stockOptionsScreenScrollView = 2131493610;
			
			public const int stockScreenIconRelativeLayout = 2131493611;
			
			public const int stockTakeItemQty = 2131493619;
			
			public const int stockTakeItemcode = 2131493618;
			
			public const int stockTakeItemdescr = 2131493617;
			
			public const int stockTakeItemsAddButton = 2131493629;
			
			public const int stockTakeItemsBottomRelativeLayout = 2131493625;
			
			public const int stockTakeItemsClearSearchImg = 2131493623;
			
			public const int stockTakeItemsFilterEditText = 2131493622;
			
			public const int stockTakeItemsMiddleRelativeLayout = 2131493630;
			
			public const int stockTakeItemsRefreshImg = 2131493624;
			
			public const int stockTakeItemsRelativeLayout = 2131493620;
			
			public const int stockTakeItemsTopLinearLayout = 2131493621;
			
			public const int stockTakeLocationOKButton = 2131493634;
			
			public const int stockTakeLocationRelativeLayout = 2131493633;
			
			public const int stockTakeMenuIconRelativeLayout = 2131493637;
			
			public const int stockTakeMenuScreenRelativeLayout = 2131493635;
			
			public const int stockTakeMenuScreenScrollView = 2131493636;
			
			public const int stockTakeQtyCancelButton = 2131493645;
			
			public const int stockTakeQtyEditText = 2131493642;
			
			public const int stockTakeQtyMinusButton = 2131493641;
			
			public const int stockTakeQtyOKButton = 2131493646;
			
			public const int stockTakeQtyPlusButton = 2131493643;
			
			public const int stockTakeQtyTitle = 2131493639;
			
			public const int stockTakeQtyTopLLayout = 2131493638;
			
			public const int stockTakeQtyokcancelrlayout = 2131493644;
			
			public const int stockTakeQtyqtyllayout = 2131493640;
			
			public const int stockToReturnGRNEditText = 2131493614;
			
			public const int stockToReturnLinearLayout = 2131493613;
			
			public const int stockToReturnRelativeLayout = 2131493612;
			
			public const int stockUsedDetailsPopUpOKbutton = 2131493662;
			
			public const int stockUsedDetailsPopupLinearLayout = 2131493651;
			
			public const int stockUsedDetailsScrollView = 2131493650;
			
			public const int stocktake_shiwprocessed = 2131493627;
			
			public const int stocktake_showall = 2131493626;
			
			public const int stocktake_showunprocessed = 2131493628;
			
			public const int stocktakeitem = 2131493616;
			
			public const int stocktakeitemsmenu_add = 2131493632;
			
			public const int stocktakeitemsmenu_ok = 2131493631;
			
			public const int sygicLLayout = 2131493663;
			
			public const int sygic_address = 2131493671;
			
			public const int sysStatusAndroidVersionTextView = 2131493678;
			
			public const int sysStatusAttachmentsTextView = 2131493681;
			
			public const int sysStatusExternalStorageTextView = 2131493680;
			
			public const int sysStatusFileEmpty = 2131493687;
			
			public const int sysStatusFileList = 2131493685;
			
			public const int sysStatusFileListView = 2131493686;
			
			public const int sysStatusHardwareModelTextView = 2131493677;
			
			public const int sysStatusInternalStorageTextView = 2131493679;
			
			public const int sysStatusLinearLayout = 2131493673;
			
			public const int sysStatusMessageEmpty = 2131493684;
			
			public const int sysStatusMessageList = 2131493682;
			
			public const int sysStatusMessageListView = 2131493683;
			
			public const int sysStatusPrefs = 2131493689;
			
			public const int sysStatusPrefsList = 2131493688;
			
			public const int sysStatusScrollView = 2131493672;
			
			public const int sysStatusTimeLastCommTextView = 2131493676;
			
			public const int sysStatusnoFilesTextView = 2131493675;
			
			public const int sysStatusnoMessagesTextView = 2131493674;
			
			public const int sysstatusmenuitems_deleteallerrors = 2131493692;
			
			public const int sysstatusmenuitems_refresh = 2131493690;
			
			public const int sysstatusmenuitems_sendsysdbnow = 2131493693;
			
			public const int sysstatusmenuitems_sync = 2131493691;
			
			public const int tabbedRelativeLayout = 2131493018;
			
			public const int tabbedWebViewerMenu_item = 2131493709;
			
			public const int tabbedWebview = 2131493708;
			
			public const int tag_transition_group = 2131492866;
			
			public const int tag_unhandled_key_event_manager = 2131492867;
			
			public const int tag_unhandled_key_listeners = 2131492868;
			
			public const int taskAddOKButton = 2131493748;
			
			public const int taskCommonNotesTextView = 2131493746;
			
			public const int taskEditLinearLayout = 2131493714;
			
			public const int taskLookUp_bOk = 2131493738;
			
			public const int taskNoteDescrTextView = 2131493743;
			
			public const int taskNoteDetailsTextView = 2131493744;
			
			public const int taskNoteEditText = 2131493745;
			
			public const int taskNoteLinearLayout = 2131493742;
			
			public const int taskNoteScrollView = 2131493741;
			
			public const int taskSurveyEditMenu_Comment = 2131493767;
			
			public const int taskSurveyEditMenu_Complete = 2131493765;
			
			public const int taskSurveyEditMenu_New = 2131493766;
			
			public const int taskSurveyEditMenu_OnlyShowQtyEqual0 = 2131493770;
			
			public const int taskSurveyEditMenu_OnlyShowQtyOver0 = 2131493769;
			
			public const int taskSurveyEditMenu_ShowAll = 2131493768;
			
			public const int taskSurveyMenuLinearLayout = 2131493755;
			
			public const int taskSurveyMenuRelativeLayout = 2131493754;
			
			public const int taskSurveyMenuSpinner = 2131493756;
			
			public const int taskSurveyRoomEditEditText = 2131493761;
			
			public const int taskSurveyRoomEditLinearLayout = 2131493759;
			
			public const int taskSurveyRoomEditMinusButton = 2131493760;
			
			public const int taskSurveyRoomEditPlusButton = 2131493762;
			
			public const int taskSurveyRoomEditRelativeLayout = 2131493758;
			
			public const int task_code = 2131493711;
			
			public const int task_description = 2131493712;
			
			public const int task_vw1 = 2131493710;
			
			public const int taskadd_bOk = 2131493733;
			
			public const int taskadd_bottom_buttons = 2131493732;
			
			public const int taskadd_textViewOverview = 2131493716;
			
			public const int tasklistview_descr = 2131493735;
			
			public const int tasklistviewitem = 2131493739;
			
			public const int tasklistviewlookup_descr = 2131493740;
			
			public const int tasksLookUpFilterEditText = 2131493736;
			
			public const int tasksLookupSearchImg = 2131493737;
			
			public const int tasksurveylistviewcount = 2131493752;
			
			public const int tasksurveylistviewicon = 2131493753;
			
			public const int tasksurveylistviewinnerllayout = 2131493750;
			
			public const int tasksurveylistviewname = 2131493751;
			
			public const int tasksurveymenumenu_done = 2131493757;
			
			public const int tcCompany = 2131493577;
			
			public const int tcPort = 2131493581;
			
			public const int tcServer = 2131493579;
			
			public const int tcUserId = 2131493523;
			
			public const int templateLinearLayout = 2131493771;
			
			public const int termsAndConditionsTextView = 2131493501;
			
			public const int terrain = 2131492884;
			
			public const int text = 2131492869;
			
			public const int text2 = 2131492870;
			
			public const int textDescription = 2131493001;
			
			public const int textInputEditText = 2131493522;
			
			public const int textInputOKButton = 2131493524;
			
			public const int textInputTextView = 2131493521;
			
			public const int textViewDoneQty = 2131493723;
			
			public const int textViewDspQty = 2131493728;
			
			public const int textViewQty = 2131493406;
			
			public const int textViewRequiredQty = 2131493718;
			
			public const int time = 2131493338;
			
			public const int timesLinearLayout = 2131493114;
			
			public const int title = 2131492871;
			
			public const int top = 2131492906;
			
			public const int topLinearLayout = 2131493749;
			
			public const int top_control_bar = 2131493235;
			
			public const int travelHomeButton = 2131493776;
			
			public const int travelHomeEnteraddress = 2131493195;
			
			public const int travelHomeLinearLayout = 2131493774;
			
			public const int travelHomeRelativeLayout = 2131493194;
			
			public const int travelHomeSatNavButton = 2131493775;
			
			public const int travelHomebuttonAddressOK = 2131493200;
			
			public const int travelHomehouseNoEditText = 2131493199;
			
			public const int travelHomehouseNoTextView = 2131493198;
			
			public const int travelHomelogo = 2131493773;
			
			public const int travelHomepostcodeEditText = 2131493197;
			
			public const int travelHomepostcodeTextView = 2131493196;
			
			public const int unLockButton = 2131493274;
			
			public const int unLockImageViewLinearLayout = 2131493273;
			
			public const int userGreeting = 2131493567;
			
			public const int userName = 2131493568;
			
			public const int userid = 2131493576;
			
			public const int vidButtonLLayout = 2131493459;
			
			public const int voidTaskfilter = 2131493764;
			
			public const int void_top_control_bar = 2131493763;
			
			public const int vw1 = 2131493734;
			
			public const int webViewerDeclineLinearLayout = 2131493778;
			
			public const int webViewerLinearLayout = 2131493777;
			
			public const int webview = 2131493781;
			
			public const int wide = 2131492889;
			
			public const int widget28 = 2131492998;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Integer {
			
			public const int cancel_button_image_alpha = 2131165185;
			
			public const int google_play_services_version = 2131165184;
			
			public const int status_bar_notification_info_maxnum = 2131165186;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public class Layout {
			
			public const int aboutActivity = 2130968576;
			
			public const int activitiesList = 2130968577;
			
			public const int activitylistviewitem = 2130968578;
			
			public const int addNewJob = 2130968579;
			
			public const int addPeriod = 2130968580;
			
			public const int adHocPurchase = 2130968581;
			
			public const int adminCode = 2130968582;
			
			public const int advancedlistview = 2130968583;
			
			public const int assetlistview = 2130968584;
			
			public const int assetlistviewitem = 2130968585;
			
			public const int assetlistviewmenu = 2130968586;
			
			public const int AttachmentListViewItem = 2130968587;
			
			public const int AttachmentsListView = 2130968588;
			
			public const int attachmentsMenu = 2130968589;
			
			public const int betaTestMenu = 2130968590;
			
			public const int browser_actions_context_menu_page = 2130968591;
			
			public const int browser_actions_context_menu_row = 2130968592;
			
			public const int calibrateshaking = 2130968593;
			
			public const int ChooseDailyRecordDay = 2130968594;
			
			public const int chooseOrderType = 2130968595;
			
			public const int clearalertsactivity = 2130968596;
			
			public const int connectGridListView = 2130968597;
			
			public const int crashDumpDetails = 2130968598;
			
			public const int customButton = 2130968599;
			
			public const int customEditText = 2130968600;
			
			public const int customerActivity = 2130968601;
			
			public const int customerAddNew = 2130968602;
			
			public const int customerLookUp = 2130968603;
			
			public const int dailyRecordDetails = 2130968604;
			
			public const int dailyRecordProcessDayMenu = 2130968605;
			
			public const int dailyrecordseventsactivity = 2130968606;
			
			public const int depottransfer = 2130968607;
			
			public const int diary = 2130968608;
			
			public const int diaryDayMenu = 2130968609;
			
			public const int diaryWeek = 2130968610;
			
			public const int diaryWeekMenu = 2130968611;
			
			public const int displayActivity = 2130968612;
			
			public const int dozeActivity = 2130968613;
			
			public const int editTasksMenu = 2130968614;
			
			public const int eventslog = 2130968615;
			
			public const int extraTravelEventChooser = 2130968616;
			
			public const int getattachmentoptions = 2130968617;
			
			public const int getCertificatePopUp = 2130968618;
			
			public const int getsitehistory = 2130968619;
			
			public const int gisFilesListViewItem = 2130968620;
			
			public const int GISMapActivity = 2130968621;
			
			public const int gisMapMenu = 2130968622;
			
			public const int gismenu = 2130968623;
			
			public const int googleServicesScannerActivity = 2130968624;
			
			public const int gridViewLookUpPopUp = 2130968625;
			
			public const int handheldJobsScreen = 2130968626;
			
			public const int homeAddress = 2130968627;
			
			public const int IdleSettings = 2130968628;
			
			public const int job = 2130968629;
			
			public const int JobListMenuItems = 2130968630;
			
			public const int jobNoteViewer = 2130968631;
			
			public const int jobscheduling = 2130968632;
			
			public const int jobschedulinglistviewitem = 2130968633;
			
			public const int jobsEscalation = 2130968634;
			
			public const int jobsmenu = 2130968635;
			
			public const int jobsMenuTasks = 2130968636;
			
			public const int jobtasks = 2130968637;
			
			public const int jobtasksmenu = 2130968638;
			
			public const int jobTemplateFormMenu = 2130968639;
			
			public const int listview = 2130968640;
			
			public const int ListViewPopUp = 2130968641;
			
			public const int lockScreen = 2130968642;
			
			public const int loggingIn = 2130968643;
			
			public const int loggingOut = 2130968644;
			
			public const int mapcustomersearch = 2130968645;
			
			public const int messageReader = 2130968646;
			
			public const int messageReaderMenu = 2130968647;
			
			public const int messageslist = 2130968648;
			
			public const int messagesListMenu = 2130968649;
			
			public const int mileageActivity = 2130968650;
			
			public const int newMessage = 2130968651;
			
			public const int newMessageMenu = 2130968652;
			
			public const int notification_action = 2130968653;
			
			public const int notification_action_tombstone = 2130968654;
			
			public const int notification_media_action = 2130968655;
			
			public const int notification_media_cancel_action = 2130968656;
			
			public const int notification_template_big_media = 2130968657;
			
			public const int notification_template_big_media_custom = 2130968658;
			
			public const int notification_template_big_media_narrow = 2130968659;
			
			public const int notification_template_big_media_narrow_custom = 2130968660;
			
			public const int notification_template_custom_big = 2130968661;
			
			public const int notification_template_icon_group = 2130968662;
			
			public const int notification_template_lines_media = 2130968663;
			
			public const int notification_template_media = 2130968664;
			
			public const int notification_template_media_custom = 2130968665;
			
			public const int notification_template_part_chronometer = 2130968666;
			
			public const int notification_template_part_time = 2130968667;
			
			public const int okMenu = 2130968668;
			
			public const int oostockconfirmationbreakdowns = 2130968669;
			
			public const int oostockconfirmations = 2130968670;
			
			public const int oostockdonate = 2130968671;
			
			public const int oostockreceive = 2130968672;
			
			public const int oostockreturns = 2130968673;
			
			public const int oostocktransfer = 2130968674;
			
			public const int oostockused = 2130968675;
			
			public const int oostockuserswithitem = 2130968676;
			
			public const int panicActivity = 2130968677;
			
			public const int partCollectionListViewItem = 2130968678;
			
			public const int partLookUp = 2130968679;
			
			public const int partsActivity = 2130968680;
			
			public const int partsActivityMenu = 2130968681;
			
			public const int portalData = 2130968682;
			
			public const int portalDataMenu = 2130968683;
			
			public const int portalSearch = 2130968684;
			
			public const int processDay = 2130968685;
			
			public const int protectionOK = 2130968686;
			
			public const int protectionOptions = 2130968687;
			
			public const int protectionStopOnLogOut = 2130968688;
			
			public const int recordAudio = 2130968689;
			
			public const int recordVideo = 2130968690;
			
			public const int rescheduleperiod = 2130968691;
			
			public const int rescheduleperioditem = 2130968692;
			
			public const int runningLate = 2130968693;
			
			public const int searchmessages = 2130968694;
			
			public const int ShowNoteActivity = 2130968695;
			
			public const int signature = 2130968696;
			
			public const int SignaturesListView = 2130968697;
			
			public const int simpleHtmlViewer = 2130968698;
			
			public const int SimpleTextInputActivity = 2130968699;
			
			public const int sitehistory = 2130968700;
			
			public const int sitehistorylvitem = 2130968701;
			
			public const int sitehistoryvisitdetails = 2130968702;
			
			public const int sketchactivity = 2130968703;
			
			public const int spinnerItem = 2130968704;
			
			public const int spinnerPopUp = 2130968705;
			
			public const int startScreen = 2130968706;
			
			public const int startScreenMenuItems = 2130968707;
			
			public const int StartUpCloseRoutines_LogInActivity = 2130968708;
			
			public const int StartUpCloseRoutines_LogInDetailsActivity = 2130968709;
			
			public const int stockAvailableToCollectList = 2130968710;
			
			public const int stockBeingCollected = 2130968711;
			
			public const int StockNotUsed = 2130968712;
			
			public const int StockOptions = 2130968713;
			
			public const int stockreturns = 2130968714;
			
			public const int stockTakeItem = 2130968715;
			
			public const int stockTakeItems = 2130968716;
			
			public const int stockTakeItemsMenu = 2130968717;
			
			public const int stockTakeLocation = 2130968718;
			
			public const int StockTakeMenu = 2130968719;
			
			public const int stockTakeQtyPopUp = 2130968720;
			
			public const int stockTransfer = 2130968721;
			
			public const int StockUsedDetailsPopUp = 2130968722;
			
			public const int sygicActivity = 2130968723;
			
			public const int SystemStatus = 2130968724;
			
			public const int systemStatusMenu = 2130968725;
			
			public const int TabbedAssetActivity = 2130968726;
			
			public const int TabbedTemplateActivity = 2130968727;
			
			public const int TabbedTemplateActivityNonJob = 2130968728;
			
			public const int tabbedWebViewerMenu = 2130968729;
			
			public const int task = 2130968730;
			
			public const int taskadd = 2130968731;
			
			public const int tasklistviewitem = 2130968732;
			
			public const int tasklookup = 2130968733;
			
			public const int tasklookuplistviewitem = 2130968734;
			
			public const int taskNote = 2130968735;
			
			public const int taskSurveyListViewItem = 2130968736;
			
			public const int TaskSurveyMenu = 2130968737;
			
			public const int taskSurveyMenuMenu = 2130968738;
			
			public const int TaskSurveyRoomEdit = 2130968739;
			
			public const int TaskSurveyRoomEditMenu = 2130968740;
			
			public const int TemplateActivity = 2130968741;
			
			public const int testGridLayout = 2130968742;
			
			public const int travelHome = 2130968743;
			
			public const int webviewer = 2130968744;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Mipmap {
			
			public const int ic_launcher = 2130903040;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public class Raw {
			
			public const int beep = 2131099648;
			
			public const int camera_swap_icon = 2131099649;
			
			public const int camera_swap_icon_pressed = 2131099650;
			
			public const int error = 2131099651;
			
			public const int flashlight_turn_off_icon = 2131099652;
			
			public const int flashlight_turn_off_icon_pressed = 2131099653;
			
			public const int flashlight_turn_on_icon = 2131099654;
			
			public const int flashlight_turn_on_icon_pressed = 2131099655;
			
			public const int ic_btn_search = 2131099656;
			
			public const int ocr_turn_off_icon = 2131099657;
			
			public const int ocr_turn_on_icon = 2131099658;
			
			public const int scan_line_blue = 2131099659;
			
			public const int scan_line_white = 2131099660;
			
			public const int scandit_logo = 2131099661;
			
			public const int scandit_logo2x = 2131099662;
			
			public const int scandit_logo3x = 2131099663;
			
			public const int scandit_tracking_logo = 2131099664;
			
			public const int scandit_tracking_logo2x = 2131099665;
			
			public const int scandit_tracking_logo3x = 2131099666;
			
			public const int tracking_beep = 2131099667;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public class String {
			
			public const int app_name = 2131230739;
			
			public const int button_label = 2131230745;
			
			public const int common_google_play_services_enable_button = 2131230721;
			
			public const int common_google_play_services_enable_text = 2131230722;
			
			public const int common_google_play_services_enable_title = 2131230723;
			
			public const int common_google_play_services_install_button = 2131230724;
			
			public const int common_google_play_services_install_text = 2131230725;
			
			public const int common_google_play_services_install_title = 2131230726;
			
			public const int common_google_play_services_notification_channel_name = 2131230727;
			
			public const int common_google_play_services_notification_ticker = 2131230728;
			
			public const int common_google_play_services_unknown_issue = 2131230720;
			
			public const int common_google_play_services_unsupported_text = 2131230729;
			
			public const int common_google_play_services_update_button = 2131230730;
			
			public const int common_google_play_services_update_text = 2131230731;
			
			public const int common_google_play_services_update_title = 2131230732;
			
			public const int common_google_play_services_updating_text = 2131230733;
			
			public const int common_google_play_services_wear_update_text = 2131230734;
			
			public const int common_open_on_phone = 2131230735;
			
			public const int common_signin_button_text = 2131230736;
			
			public const int common_signin_button_text_long = 2131230737;
			
			public const int databaseVersion = 2131230740;
			
			public const int description = 2131230744;
			
			public const int expandedlvtag = 2131230752;
			
			public const int jobs_empty = 2131230749;
			
			public const int listview_empty = 2131230751;
			
			public const int notes_empty = 2131230750;
			
			public const int nulldate = 2131230746;
			
			public const int select_value = 2131230741;
			
			public const int selected = 2131230743;
			
			public const int start_travelling = 2131230742;
			
			public const int status_bar_notification_info_overflow = 2131230738;
			
			public const int tasks = 2131230747;
			
			public const int tasks_empty = 2131230748;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public class Style {
			
			public const int ButtonStyle = 2131361805;
			
			public const int CustomTheme_LauncherTheme = 2131361806;
			
			public const int MyTabTextStyle = 2131361814;
			
			public const int PurpleButtonStyle = 2131361807;
			
			public const int SpinnerDropDownItem = 2131361810;
			
			public const int SpinnerItem = 2131361809;
			
			public const int TextAppearance = 2131361811;
			
			public const int TextAppearance_Compat_Notification = 2131361798;
			
			public const int TextAppearance_Compat_Notification_Info = 2131361799;
			
			public const int TextAppearance_Compat_Notification_Info_Media = 2131361792;
			
			public const int TextAppearance_Compat_Notification_Line2 = 2131361804;
			
			public const int TextAppearance_Compat_Notification_Line2_Media = 2131361796;
			
			public const int TextAppearance_Compat_Notification_Media = 2131361793;
			
			public const int TextAppearance_Compat_Notification_Time = 2131361800;
			
			public const int TextAppearance_Compat_Notification_Time_Media = 2131361794;
			
			public const int TextAppearance_Compat_Notification_Title = 2131361801;
			
			public const int TextAppearance_Compat_Notification_Title_Media = 2131361795;
			
			public const int Widget_Compat_NotificationActionContainer = 2131361802;
			
			public const int Widget_Compat_NotificationActionText = 2131361803;
			
			public const int Widget_Support_CoordinatorLayout = 2131361797;
			
			public const int customtheme = 2131361808;
			
			public const int customtheme_ActionBar_TitleTextStyle = 2131361813;
			
			public const int customtheme_ActionBarStyle = 2131361812;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public class Xml {
			
			public const int provider_paths = 2131034112;
			
			public const int xamarin_essentials_fileprovider_file_paths = 2131034113;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
		
		public class Styleable {
			
			public static int[] ColorStateListItem = new int[] {
									0x010101a5,
									0x0101031f,
									0x7f010026};
			
			public const int ColorStateListItem_alpha = 2;
			
			public const int ColorStateListItem_android_alpha = 1;
			
			public const int ColorStateListItem_android_color = 0;
			
			public static int[] CoordinatorLayout = new int[] {
									0x7f01001e,
									0x7f01001f};
			
			public static int[] CoordinatorLayout_Layout = new int[] {
									0x010100b3,
									0x7f010020,
									0x7f010021,
									0x7f010022,
									0x7f010023,
									0x7f010024,
									0x7f010025};
			
			public const int CoordinatorLayout_Layout_android_layout_gravity = 0;
			
			public const int CoordinatorLayout_Layout_layout_anchor = 2;
			
			public const int CoordinatorLayout_Layout_layout_anchorGravity = 4;
			
			public const int CoordinatorLayout_Layout_layout_behavior = 1;
			
			public const int CoordinatorLayout_Layout_layout_dodgeInsetEdges = 6;
			
			public const int CoordinatorLayout_Layout_layout_insetEdge = 5;
			
			public const int CoordinatorLayout_Layout_layout_keyline = 3;
			
			public const int CoordinatorLayout_keylines = 0;
			
			public const int CoordinatorLayout_statusBarBackground = 1;
			
			public static int[] FontFamily = new int[] {
									0x7f010027,
									0x7f010028,
									0x7f010029,
									0x7f01002a,
									0x7f01002b,
									0x7f01002c};
			
			public static int[] FontFamilyFont = new int[] {
									0x01010532,
									0x01010533,
									0x0101053f,
									0x0101056f,
									0x01010570,
									0x7f01002d,
									0x7f01002e,
									0x7f01002f,
									0x7f010030,
									0x7f010031};
			
			public const int FontFamilyFont_android_font = 0;
			
			public const int FontFamilyFont_android_fontStyle = 2;
			
			public const int FontFamilyFont_android_fontVariationSettings = 4;
			
			public const int FontFamilyFont_android_fontWeight = 1;
			
			public const int FontFamilyFont_android_ttcIndex = 3;
			
			public const int FontFamilyFont_font = 6;
			
			public const int FontFamilyFont_fontStyle = 5;
			
			public const int FontFamilyFont_fontVariationSettings = 8;
			
			public const int FontFamilyFont_fontWeight = 7;
			
			public const int FontFamilyFont_ttcIndex = 9;
			
			public const int FontFamily_fontProviderAuthority = 0;
			
			public const int FontFamily_fontProviderCerts = 3;
			
			public const int FontFamily_fontProviderFetchStrategy = 4;
			
			public const int FontFamily_fontProviderFetchTimeout = 5;
			
			public const int FontFamily_fontProviderPackage = 1;
			
			public const int FontFamily_fontProviderQuery = 2;
			
			public static int[] GradientColor = new int[] {
									0x0101019d,
									0x0101019e,
									0x010101a1,
									0x010101a2,
									0x010101a3,
									0x010101a4,
									0x01010201,
									0x0101020b,
									0x01010510,
									0x01010511,
									0x01010512,
									0x01010513};
			
			public const int GradientColor_android_centerColor = 7;
			
			public const int GradientColor_android_centerX = 3;
			
			public const int GradientColor_android_centerY = 4;
			
			public const int GradientColor_android_endColor = 1;
			
			public const int GradientColor_android_endX = 10;
			
			public const int GradientColor_android_endY = 11;
			
			public const int GradientColor_android_gradientRadius = 5;
			
			public const int GradientColor_android_startColor = 0;
			
			public const int GradientColor_android_startX = 8;
			
			public const int GradientColor_android_startY = 9;
			
			public const int GradientColor_android_tileMode = 6;
			
			public const int GradientColor_android_type = 2;
			
			public static int[] GradientColorItem = new int[] {
									0x010101a5,
									0x01010514};
			
			public const int GradientColorItem_android_color = 0;
			
			public const int GradientColorItem_android_offset = 1;
			
			public static int[] LoadingImageView = new int[] {
									0x7f010017,
									0x7f010018,
									0x7f010019};
			
			public const int LoadingImageView_circleCrop = 2;
			
			public const int LoadingImageView_imageAspectRatio = 1;
			
			public const int LoadingImageView_imageAspectRatioAdjust = 0;
			
			public static int[] MapAttrs = new int[] {
									0x7f010000,
									0x7f010001,
									0x7f010002,
									0x7f010003,
									0x7f010004,
									0x7f010005,
									0x7f010006,
									0x7f010007,
									0x7f010008,
									0x7f010009,
									0x7f01000a,
									0x7f01000b,
									0x7f01000c,
									0x7f01000d,
									0x7f01000e,
									0x7f01000f,
									0x7f010010,
									0x7f010011,
									0x7f010012,
									0x7f010013,
									0x7f010014,
									0x7f010015,
									0x7f010016};
			
			public const int MapAttrs_ambientEnabled = 16;
			
			public const int MapAttrs_cameraBearing = 1;
			
			public const int MapAttrs_cameraMaxZoomPreference = 18;
			
			public const int MapAttrs_cameraMinZoomPreference = 17;
			
			public const int MapAttrs_cameraTargetLat = 2;
			
			public const int MapAttrs_cameraTargetLng = 3;
			
			public const int MapAttrs_cameraTilt = 4;
			
			public const int MapAttrs_cameraZoom = 5;
			
			public const int MapAttrs_latLngBoundsNorthEastLatitude = 21;
			
			public const int MapAttrs_latLngBoundsNorthEastLongitude = 22;
			
			public const int MapAttrs_latLngBoundsSouthWestLatitude = 19;
			
			public const int MapAttrs_latLngBoundsSouthWestLongitude = 20;
			
			public const int MapAttrs_liteMode = 6;
			
			public const int MapAttrs_mapType = 0;
			
			public const int MapAttrs_uiCompass = 7;
			
			public const int MapAttrs_uiMapToolbar = 15;
			
			public const int MapAttrs_uiRotateGestures = 8;
			
			public const int MapAttrs_uiScrollGestures = 9;
			
			public const int MapAttrs_uiTiltGestures = 10;
			
			public const int MapAttrs_uiZoomControls = 11;
			
			public const int MapAttrs_uiZoomGestures = 12;
			
			public const int MapAttrs_useViewLifecycle = 13;
			
			public const int MapAttrs_zOrderOnTop = 14;
			
			public static int[] SignInButton = new int[] {
									0x7f01001a,
									0x7f01001b,
									0x7f01001c};
			
			public const int SignInButton_buttonSize = 0;
			
			public const int SignInButton_colorScheme = 1;
			
			public const int SignInButton_scopeUris = 2;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
